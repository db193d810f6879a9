/*
 * Adds kiosk administration actions to the front terminal: a plugins-menu entry that opens a
 * chooser of maintenance commands, and a payment-screen button for putting a kiosk payment back on
 * an order. Most commands pass their work to IPluginButtonsHelper or other injected services,
 * while the handler picks the kiosk or order through popups, asks for confirmation and logs the
 * outcome. The payment button's id is shared by PaymentScreenUpdated, which sets its state when
 * the cached kiosk payment is missing from the order, and ReAddPayment, which resets that state
 * after a successful re-add. Every registration made in the constructor is kept in a stack and
 * released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Transport.Models;
using ObriRel.Front.Kiosk.Transport.Services;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
namespace ObriRel.Front.Kiosk.Handlers
{
    [UsedImplicitly]
    public class PluginButtonsHandler : IPluginButtons
    {
        private readonly IBackupMenuButtonService _backupMenuButtonService;
        
        /// <summary>
        /// Holds each disposable registration from the constructor; because it is a stack, Dispose
        /// walks it newest first.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        /// <summary>
        /// Icon data handed to AddButtonToPaymentScreen for the re-add payment button.
        /// </summary>
        private const string _iconMoney = "M5.5 5c-.655 0-.66 1.01 0 1h22c.286 0 .5.214.5.5v13c0 .66 1 .66 1 0v-13c0-.822-.678-1.5-1.5-1.5h-22zm-2 2c-.654 0-.654 1 0 1h22c.286 0 .5.214.5.5v13c0 .665 1.01.66 1 0v-13c0-.822-.678-1.5-1.5-1.5h-22zm-2 2C.678 9 0 9.678 0 10.5v12c0 .822.678 1.5 1.5 1.5h22c.822 0 1.5-.678 1.5-1.5v-12c0-.822-.678-1.5-1.5-1.5h-22zm0 1h22c.286 0 .5.214.5.5v12c0 .286-.214.5-.5.5h-22c-.286 0-.5-.214-.5-.5v-12c0-.286.214-.5.5-.5zm1 1c-.276 0-.5.224-.5.5v2c0 .672 1 .656 1 0V12h1.5c.672 0 .656-1 0-1h-2zm10 0C9.468 11 7 13.468 7 16.5S9.468 22 12.5 22s5.5-2.468 5.5-5.5-2.468-5.5-5.5-5.5zm8 0c-.656 0-.672 1 0 1H22v1.5c0 .656 1 .672 1 0v-2c0-.276-.224-.5-.5-.5h-2zm-8 1c2.49 0 4.5 2.01 4.5 4.5S14.99 21 12.5 21 8 18.990 8 16.5s2.01-4.5 4.5-4.5zm0 1c-.277 0-.5.223-.5.5v.594c-.578.21-1 .76-1 1.406 0 .82.68 1.5 1.5 1.5.28 0 .5.212.5.5 0 .288-.22.5-.5.5h-1c-.338-.005-.5.248-.5.5s.162.505.5.5h.5v.5c0 .277.223.5.5.5s.5-.223.5-.5v-.594c.578-.21 1-.76 1-1.406 0-.82-.68-1.5-1.5-1.5-.28 0-.5-.212-.5-.5 0-.288.22-.5.5-.5h1c.338.005.5-.248.5-.5s-.162-.505-.5-.5H13v-.5c0-.277-.223-.5-.5-.5zm-10 6.002c-.25-.002-.5.162-.5.498v2c0 .276.224.5.5.5h2c.656 0 .672-1 0-1H3v-1.5c0-.328-.25-.496-.5-.498zm20 0c-.25.002-.5.17-.5.498V21h-1.5c-.672 0-.656 1 0 1h2c.276 0 .5-.224.5-.5v-2c0-.336-.25-.5-.5-.498z";
        /// <summary>
        /// Item1 is the button id used to change its state later; Item2 removes the button and is
        /// also pushed onto _subscriptions.
        /// </summary>
        private readonly (Guid, IDisposable) _readdPaymentButton;
        private readonly Resto.Front.Api.ILog _logger;
        private readonly IOrdersWithPaymentErrors _ordersWithPaymentErrorsService;
        private readonly IPluginButtonsHelper _pluginButtonsHelper;
        
        /// <inheritdoc />
        public PluginButtonsHandler(IBackupMenuButtonService backupMenuButtonService,
            ILog logger,
            IOrdersWithPaymentErrors ordersWithPaymentErrorsService,
            IPluginButtonsHelper pluginButtonsHelper)
        {
            _pluginButtonsHelper = pluginButtonsHelper;
            _backupMenuButtonService = backupMenuButtonService;
            _logger = logger;
            _ordersWithPaymentErrorsService = ordersWithPaymentErrorsService;
            // The menu button, the payment-screen handler and the payment button are pushed in
            // this order, so Dispose releases them in reverse.
            _subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(
                Resources.MainButton,
                ShowKioskActionsMenu));
            _readdPaymentButton = PluginContext.Operations.AddButtonToPaymentScreen(
                Resources.ReAddPayment,
                false,
                false, 
                ReAddPayment,
                _iconMoney);
            _subscriptions.Push(PluginContext.Notifications.PaymentScreenUpdated.Subscribe(PaymentScreenUpdated));
            _subscriptions.Push(_readdPaymentButton.Item2);
        }

        private void ShowKioskActionsMenu((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            // Maps each caption to its callback; all callbacks share the (IViewManager,
            // IReceiptPrinter) signature, so whichever one is chosen can be invoked with the same
            // tuple.
            var actions = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>
            {
                { Resources.RenewSSTMenuButton, ReloadMenu },
                { Resources.RenewSSTSettingsButton, ReloadSettings },
                { Resources.RepoenSSTShiftButton, ReopenShift },
                { Resources.RepeatRefundSSTButton, RepeatRefund },
                { Resources.ErrorPaymentOrdersButtonCaption, PaymentErrorOrdersButtonCallback },
                { Resources.ServiceModeButton, ServiceMode },
                { Resources.SelectBackupMenuButtonTitle, _backupMenuButtonService.OnSelectBackupMenuCallback },
                { Resources.RebootPluginButtonName, OnPluginRebootCallback },
                { Resources.ProcessHungOrdersButtonName, ProcessHungOrdersCallback }
            };

            // The backup-menu service receives the dictionary before its keys are captured, so the
            // chooser shows the entries as they stand after this call.
            _backupMenuButtonService.UpdateDeleteBackupButtonState(actions);

            // One key snapshot serves both the popup and the lookup of the returned index, which
            // keeps positions aligned.
            List<string> actionKeys = actions.Keys.ToList();
            int selectedIndex = tuple.viewManager.ShowChooserPopup(
                Resources.MainButton,
                actionKeys,
                -1,
                ButtonWidth.ExtraWide);

            // -1 is treated as no choice, so closing the popup runs nothing.
            if (selectedIndex == -1)
                return;
            actions[actionKeys[selectedIndex]].Invoke(tuple);
        }

        private void ProcessHungOrdersCallback((IViewManager viewManager, IReceiptPrinter receiptPrinter) obj)
        {
            try
            {
                IReadOnlyList<IOrder> orders = PluginContext.Operations.GetOrders(false, false);
                PluginContext.Log.Info($"OrderOriginName from GeneralSettings {FenvoDexPlugin.GeneralSettings.OrderOriginName}");
                foreach (IOrder order in orders)
                {
                    PluginContext.Log.Info($"Order id {order.Id} number {order.Number} origin name {order.OriginName} is in status {Enum.GetName(typeof(OrderStatus), order.Status)} payment sum {order.Payments.Sum(p => p.Sum)} result sum {order.ResultSum}");
                }

                // An order is paid only if its status is at or before Bill, its result sum is
                // positive, its origin matches the configured origin name ignoring case or
                // contains "kiosk" in Latin or Cyrillic, and its payments add up exactly to the
                // result sum; e.g. a result of 500 with payments of 300 and 200 qualifies, while
                // one with only 300 paid is skipped.
                var toPayOrders = orders
                    .Where(o => o.Status <= OrderStatus.Bill && o.ResultSum > decimal.Zero)
                    .Where(o => string.Equals(o.OriginName, FenvoDexPlugin.GeneralSettings.OrderOriginName,
                                    StringComparison.InvariantCultureIgnoreCase) ||
                                (o.OriginName != null &&
                                 (o.OriginName.ToLower().Contains("kiosk") || o.OriginName.ToLower().Contains("киоск"))))
                    .Where(o => o.Payments.Sum(p => p.Sum) == o.ResultSum).ToList();
                
                foreach (IOrder order in toPayOrders)
                {
                    // Each order is paid inside its own try, so a failing payment is logged and
                    // the remaining orders are still processed.
                    try
                    {
                        PluginContext.Operations.PayOrder(order, true, PluginContext.Operations.GetCredentials());
                        PluginContext.Log.Info($"Order id {order.Id} number {order.Number} was paid successfully");
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error($"Got error while trying to pay order: id {order.Id} number {order.Number}", ex);
                    }
                }
                
                // Removal uses the list fetched at the start: kiosk-origin orders opened at least
                // an hour ago that are still New and have no payments. Orders paid above already
                // carry payments, so none of them are removed here.
                OrderRpcService.RemoveLegacyOrders(orders.Where(o => string.Equals(o.OriginName, FenvoDexPlugin.GeneralSettings.OrderOriginName,
                                                                        StringComparison.InvariantCultureIgnoreCase) ||
                                                                    (o.OriginName != null &&
                                                                     (o.OriginName.ToLower().Contains("kiosk") ||
                                                                      o.OriginName.ToLower().Contains("киоск")))
                                                                      )
                    .Where(o => o.OpenTime <= DateTime.Now.AddHours(-1) && o.Status == OrderStatus.New && !o.Payments.Any()).ToList());
            }
            catch (Exception ex)
            {
                // A failure outside the per-order loop, such as while fetching orders, ends the
                // whole run and is only logged.
                PluginContext.Log.Error($"Got exception in ProcessHungOrdersCallback", ex);
            }
        }

        private void OnPluginRebootCallback((IViewManager viewManager, IReceiptPrinter receiptPrinter) obj)
        {
            PluginContext.Log.Info($"Plugin will be reboot, requested from button!");
            // The reboot happens only after the user confirms; cancelling leaves the plugin
            // running.
            if (obj.viewManager.ShowOkCancelPopup(ObriRel.Front.Kiosk.Properties.Resources.RestartPlugin,
                ObriRel.Front.Kiosk.Properties.Resources.RestartPlugin + "?"))
            {
                _pluginButtonsHelper.RebootPluginButtonProcessing();
            }
        }

        private void PaymentScreenUpdated((IPaymentScreenUpdatedContext eventContext, IViewManager viewManager) tuple)
        {
            // Acts only on orders the kiosk payment cache knows about; when none of the screen's
            // current payments carries the cached payment id, the kiosk payment is no longer on
            // the order and the re-add button's state is set to true.
            if (FenvoDexPlugin.KioskOrderPaymentsCache.TryGetById(tuple.eventContext.OrderId,
                    out KioskOrderPaymentsData kioskOrderPaymentData) &&
                tuple.eventContext.Payments.All(p => !p.Id.Equals(kioskOrderPaymentData.PaymentId)))
            {
                PluginContext.Operations.UpdatePaymentScreenButtonState(_readdPaymentButton.Item1, null, null, true);
            }
        }

        private void ReAddPayment((IOrder order, IOperationService operationService, IViewManager viewManager, (Guid paymentItemId, string username, bool doNotAskCredentials, string orderNumber) additionalData) tuple)
        {
            // The state goes back to false only when the helper reports success; otherwise it
            // stays as PaymentScreenUpdated left it.
            if (_pluginButtonsHelper.TryReAddPaymentButtonProcessing(tuple.operationService, tuple.order))
            {
                PluginContext.Operations.UpdatePaymentScreenButtonState(_readdPaymentButton.Item1, null, null, false);
            }
        }

        private void ServiceMode((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            PluginContext.Log.Info("ServiceMode button pressed.");
            try
            {
                List<KeyValuePair<Guid, ConnectedWsClientModel>> clients = _pluginButtonsHelper.GetAllKiosksClients();

                // Each label shows the kiosk's current Disabled/Active state, and the labels keep
                // the order of clients, so the chosen index maps straight back to its entry.
                List<string> clientNames = clients.Select(kvp => $"{kvp.Value.KioskName} " +
                                                                 $"[{(kvp.Value.IsDisabled ? Resources.Disabled : Resources.Active)}]").ToList();
                int selectedIndex = tuple.viewManager.ShowChooserPopup(
                    Resources.ServiceMode,
                    clientNames);

                if (selectedIndex == -1)
                    return;
                KeyValuePair<Guid, ConnectedWsClientModel> selectedKioskModel = clients[selectedIndex];
                PluginContext.Log.Info($"Chosen client name: {selectedKioskModel.Value.KioskName} " +
                                            $"id: {selectedKioskModel.Value.KioskId}' " +
                                            $"current state is '{(selectedKioskModel.Value.IsDisabled ? Resources.Disabled : Resources.Active)}'");
                // The offered action is the opposite of the current state: an active kiosk can be
                // disabled and a disabled one enabled, each behind an OK/Cancel confirmation that
                // names the target state.
                if (!selectedKioskModel.Value.IsDisabled)
                {
                    if (tuple.viewManager.ShowOkCancelPopup(Resources.ServiceMode,
                            string.Format(Resources.ChangeState,
                                selectedKioskModel.Value.KioskName, Resources.Disabled)))
                    {
                        _pluginButtonsHelper.DisableKiosk(selectedKioskModel);
                        // Shown only once DisableKiosk returns without throwing; an exception
                        // skips it and is logged below.
                        tuple.viewManager.ShowOkPopup(Resources.ServiceMode, Resources.CommandSet);
                    }
                }
                else if (tuple.viewManager.ShowOkCancelPopup(Resources.ServiceMode,
                             string.Format(Resources.ChangeState,
                                 selectedKioskModel.Value.KioskName, Resources.Active)))
                {
                    _pluginButtonsHelper.EnableKiosk(selectedKioskModel);
                    tuple.viewManager.ShowOkPopup(Resources.ServiceMode, Resources.CommandSet);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        private void RepeatRefund((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            _logger.Info($"RepeatRefund button pressed.");
            try
            {
                // The helper returns id and number pairs; the popup shows only the numbers, and
                // the id of the chosen pair is used to fetch the current order.
                List<(Guid Id, string Number)> orders = _pluginButtonsHelper.GetOrders(true);
                if (orders.Count > 0)
                {
                    int selectedOrderIndex = tuple.viewManager.ShowChooserPopup(
                        Resources.SelectOrder,
                        orders.Select(x => x.Number).ToList());

                    if (selectedOrderIndex == -1)
                        return;

                    PluginContext.Log.Info($"Chosen index {selectedOrderIndex}");
                    (Guid Id, string Number) selectedOrder = orders[selectedOrderIndex];
                    // The refund is repeated by sending the order through the deleted-order path,
                    // marked as started from the front.
                    OrdersObserver.ProcessDeletedOrder(PluginContext.Operations.GetOrderById(selectedOrder.Id), isFromFront: true);
                }
                else
                {
                    PluginContext.Log.Info("No orders to repeat refund");
                    // With no candidates an error popup appears instead of an empty chooser.
                    tuple.viewManager.ShowErrorPopup(Resources.NoOrdersToRefund);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }
        private void PaymentErrorOrdersButtonCallback((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            PluginContext.Log.Info($"PaymentErrorOrdersButtonCallback button pressed.");
            // Flags this as a manual button press rather than part of closing the cafe session.
            _ordersWithPaymentErrorsService.HandlePaymentErrorOrders(tuple, isFromCafeSessionClosing: false);
        }
        private void ReopenShift((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            try
            {
                // The reopen signal is offered only while all cafe sessions are open; otherwise an
                // error message is posted and nothing is sent.
                if (PluginContext.Operations.IsAllCafeSessionsOpen())
                {
                    List<KeyValuePair<Guid, ConnectedWsClientModel>> terminalIds = _pluginButtonsHelper.GetAllKiosksClients();
                    PluginContext.Log.Warn($"Button [ReopenShift] pressed. Terminals: {JsonConvert.SerializeObject(terminalIds)}");
                    int selected = tuple.viewManager.ShowChooserPopup(Resources.ChooseTerminals,
                        terminalIds.Select(kvp => kvp.Value.KioskName).ToList());

                    if (selected == -1)
                        return;

                    KeyValuePair<Guid, ConnectedWsClientModel> ids = terminalIds[selected];
                    // Only the chosen entry's key, the Guid the client is stored under, is sent.
                    _pluginButtonsHelper.SendReopenShiftSignal(ids.Key);
                }
                else
                {
                    PluginContext.Log.Warn("All cafe sessions closed");
                    PluginContext.Operations.AddErrorMessage(Resources.ClosedCafeSession, "FenvoDex");
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// The tuple is unused; the parameter exists so the method fits the callback type in the
        /// actions map.
        /// </summary>
        private void ReloadMenu((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            _pluginButtonsHelper.ReloadMenuButtonProcessing();
        }

        private void ReloadSettings((IViewManager viewManager, IReceiptPrinter receiptPrinter) tuple)
        {
            _pluginButtonsHelper.ReloadSettingsButtonProcessing();
        }
        /// <inheritdoc />
        public void Dispose()
        {
            // Enumerating a Stack goes from newest to oldest, so the payment button is released
            // first and the menu button last.
            foreach (IDisposable disposable in _subscriptions)
                disposable.Dispose();
        }
    }
}
