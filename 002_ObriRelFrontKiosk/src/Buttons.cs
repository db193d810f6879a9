/*
 * Registers the kiosk plugin's operator controls in the front and handles their presses: five
 * plugin-menu buttons, one payment-screen button and a payment-screen update subscription. Each
 * registration returns an IDisposable kept in a stack so that Dispose can remove them all. The
 * payment-screen handler and the re-add button share the cached kiosk payment for an order. The
 * handler enables the button when that payment is missing from the order, and the button adds the
 * payment back and then disables itself. The other handlers send commands to connected kiosk
 * clients over the web socket server, re-run refund handling for cancelled orders, or reload the
 * menu and settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket;
using ObriRel.Front.Kiosk.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using IOrder = Resto.Front.Api.Data.Orders.IOrder;

namespace ObriRel.Front.Kiosk
{
    /// <summary>
    /// Each button handler wraps its body in a try/catch that logs the exception, so a failing
    /// press does not throw back into the front. PaymentScreenUpdated has no such guard.
    /// </summary>
    internal class Buttons : IDisposable
    {
        /// <summary>
        /// Item1 is the button id passed to UpdatePaymentScreenButtonState. Item2 is the button's
        /// registration, which is also pushed onto _subscriptions so that Dispose removes the
        /// button.
        /// </summary>
        private readonly (Guid, IDisposable) _readdPaymentButton;
        /// <summary>
        /// Holds registrations in creation order. A Stack enumerates from the top down, so Dispose
        /// releases them in reverse order, with the payment-screen button first.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();
        /// <summary>
        /// Vector path data passed as iconPathData when the re-add payment button is created.
        /// </summary>
        private string _iconMoney =
            @"M5.5 5c-.655 0-.66 1.01 0 1h22c.286 0 .5.214.5.5v13c0 .66 1 .66 1 0v-13c0-.822-.678-1.5-1.5-1.5h-22zm-2 2c-.654 0-.654 1 0 1h22c.286 0 .5.214.5.5v13c0 .665 1.01.66 1 0v-13c0-.822-.678-1.5-1.5-1.5h-22zm-2 2C.678 9 0 9.678 0 10.5v12c0 .822.678 1.5 1.5 1.5h22c.822 0 1.5-.678 1.5-1.5v-12c0-.822-.678-1.5-1.5-1.5h-22zm0 1h22c.286 0 .5.214.5.5v12c0 .286-.214.5-.5.5h-22c-.286 0-.5-.214-.5-.5v-12c0-.286.214-.5.5-.5zm1 1c-.276 0-.5.224-.5.5v2c0 .672 1 .656 1 0V12h1.5c.672 0 .656-1 0-1h-2zm10 0C9.468 11 7 13.468 7 16.5S9.468 22 12.5 22s5.5-2.468 5.5-5.5-2.468-5.5-5.5-5.5zm8 0c-.656 0-.672 1 0 1H22v1.5c0 .656 1 .672 1 0v-2c0-.276-.224-.5-.5-.5h-2zm-8 1c2.49 0 4.5 2.01 4.5 4.5S14.99 21 12.5 21 8 18.990 8 16.5s2.01-4.5 4.5-4.5zm0 1c-.277 0-.5.223-.5.5v.594c-.578.21-1 .76-1 1.406 0 .82.68 1.5 1.5 1.5.28 0 .5.212.5.5 0 .288-.22.5-.5.5h-1c-.338-.005-.5.248-.5.5s.162.505.5.5h.5v.5c0 .277.223.5.5.5s.5-.223.5-.5v-.594c.578-.21 1-.76 1-1.406 0-.82-.68-1.5-1.5-1.5-.28 0-.5-.212-.5-.5 0-.288.22-.5.5-.5h1c.338.005.5-.248.5-.5s-.162-.505-.5-.5H13v-.5c0-.277-.223-.5-.5-.5zm-10 6.002c-.25-.002-.5.162-.5.498v2c0 .276.224.5.5.5h2c.656 0 .672-1 0-1H3v-1.5c0-.328-.25-.496-.5-.498zm20 0c-.25.002-.5.17-.5.498V21h-1.5c-.672 0-.656 1 0 1h2c.276 0 .5-.224.5-.5v-2c0-.336-.25-.5-.5-.498z";

        /// <summary>
        /// Every menu button uses a handler that takes (IViewManager, IReceiptPrinter). Its label
        /// comes from Resources.
        /// </summary>
        public Buttons()
        {
            _subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(Resources.RenewSSTMenuButton,
                ReloadMenu));
            _subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(Resources.RenewSSTSettingsButton,
                ReloadSettings));
            _subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(Resources.RepoenSSTShiftButton,
                ReopenShift));
            _subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(Resources.RepeatRefundSSTButton,
                RepeatRefund));

            _subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu(Resources.ServiceModeButton,
                ServiceMode));

            // Payment screen refreshes are what re-enable the re-add button (see
            // PaymentScreenUpdated).
            _subscriptions.Push(PluginContext.Notifications.PaymentScreenUpdated.Subscribe(PaymentScreenUpdated));

            // Both popups are turned off, so a press goes straight to ReAddPayment without a
            // confirmation step.
            _readdPaymentButton = PluginContext.Operations.AddButtonToPaymentScreen(
                header: Resources.ReAddPayment,
                showOkPopup: false,
                showCancelPopup: false,
                onButtonPressDelegate: ReAddPayment
                ,iconPathData: _iconMoney
            );
            // Pushed last, so it is the first registration disposed.
            _subscriptions.Push(_readdPaymentButton.Item2);
        }

        /// Включает кнопку [_readdPaymentButton] если платеж отсутствует
        private void PaymentScreenUpdated((IPaymentScreenUpdatedContext, IViewManager) tuple)
        {
            // Nothing happens when the order has no cached kiosk payment. Otherwise the button is
            // enabled if none of the order's payments carries the cached PaymentId, which includes
            // an order with no payments at all. This handler never disables the button; only
            // ReAddPayment does that.
            if (FenvoDexPlugin.KioskOrderPaymentsCache.TryGetById(tuple.Item1.OrderId,
                    out KioskOrderPaymentsData kioskOrderPaymentData))
                if (tuple.Item1.Payments.All(p => !p.Id.Equals(kioskOrderPaymentData.PaymentId)))
                    PluginContext.Operations.UpdatePaymentScreenButtonState(_readdPaymentButton.Item1, null, null,
                        true);
        }

        /// <summary>
        /// Puts the kiosk payment recorded in KioskOrderPaymentsCache back onto the order on the
        /// payment screen, under the same condition PaymentScreenUpdated uses to enable the button.
        /// </summary>
        private void ReAddPayment((IOrder, IOperationService, IViewManager, (Guid, string, bool, string)) tuple)
        {
            PluginContext.Log.Info("ReAddPayment button pressed.");
            try
            {
                // The condition is checked again at press time, so a press after the payment is
                // already on the order adds nothing.
                if (FenvoDexPlugin.KioskOrderPaymentsCache.TryGetById(tuple.Item1.Id,
                        out KioskOrderPaymentsData kioskOrderPaymentData))
                    if (tuple.Item1.Payments.All(p => !p.Id.Equals(kioskOrderPaymentData.PaymentId)))
                    {
                        // The cached PaymentInfo travels with the new payment as JSON in
                        // CustomData.
                        var paymentAdditionalData = new ExternalPaymentItemAdditionalData
                        {
                            CustomData = JsonConvert.SerializeObject(kioskOrderPaymentData.PaymentInfo)
                        };
                        // Adds an external payment for the cached Sum, using
                        // FenvoDexPlugin.DefaultPayment as the payment type and credentials taken
                        // from the operations service.
                        var payment = tuple.Item2.AddExternalPaymentItem(kioskOrderPaymentData.Sum, false,
                            paymentAdditionalData, default, FenvoDexPlugin.DefaultPayment, tuple.Item1,
                            OperationServiceExtensions.GetCredentials(PluginContext.Operations));

                        // Storing the new payment id lets the next PaymentScreenUpdated find the
                        // payment on the order and leave the button alone. Without this, the
                        // button would be enabled again and another press would add a second
                        // payment.
                        kioskOrderPaymentData.PaymentId = payment.Id;

                        FenvoDexPlugin.KioskOrderPaymentsCache.AddOrUpdate(tuple.Item1.Id, kioskOrderPaymentData);

                        // Reached only after the payment and the cache update succeed. If either
                        // throws, the catch logs the exception and the button keeps its current
                        // state.
                        PluginContext.Operations.UpdatePaymentScreenButtonState(_readdPaymentButton.Item1, null,
                            isEnabled: false);
                    }
            }
            catch (Exception e)
            {
                // Failures are only logged; the operator gets no popup.
                PluginContext.Log.Error($"{e}");
            }
        }


        /// <summary>
        ///     Функция для переключения состояния сервисного режима клиентов
        /// </summary>
        /// <param name="tuple"></param>
        private void ServiceMode((IViewManager, IReceiptPrinter) tuple)
        {
            PluginContext.Log.Info("ServiceMode button pressed.");
            try
            {
                // Only kiosk-type clients are listed. ToList fixes their order so that the chooser
                // index maps back to the same entry.
                var list = WebSocketServer.ConnectedClientsCache.GetAllItemsAsReadonly()
                    .Where(kvp => kvp.Value.ClientType == WebSocketClientType.Kiosk).ToList();
                var index = tuple.Item1.ShowChooserPopup(Resources.ServiceMode,
                    list.Select(kvp =>
                        kvp.Value.KioskName + " [" +
                        (kvp.Value.IsDisabled ? Resources.Disabled : Resources.Active) + "]").ToList());
                // A result of -1 means the chooser was dismissed.
                if (index == -1) return;
                var clientModel = list[index];
                PluginContext.Log.Info(
                    $"Chosen client name: {clientModel.Value.KioskName} id: {clientModel.Value.KioskId}' current state is '{(clientModel.Value.IsDisabled ? Resources.Disabled : Resources.Active)}'");

                // This is a toggle: an active kiosk is offered for disabling, a disabled one for
                // activation, and each needs OK in the confirmation popup.
                if (!clientModel.Value.IsDisabled)
                {
                    if (tuple.Item1.ShowOkCancelPopup(Resources.ServiceMode,
                        string.Format(Resources.ChangeState, clientModel.Value.KioskName, Resources.Disabled)))
                    {
                        // The cached client state is changed before the command is sent, so the
                        // chooser labels show the new state on the next press.
                        clientModel.Value.SetIsDisable(true);

                        // The command goes only to the chosen client's key.
                        WebSocketServer.NotifyClient(clientModel.Key, "BlockTerminal");
                        tuple.Item1.ShowOkPopup(Resources.ServiceMode, Resources.CommandSet);
                    }
                }
                else
                {
                    if (tuple.Item1.ShowOkCancelPopup(Resources.ServiceMode,
                        string.Format(Resources.ChangeState, clientModel.Value.KioskName, Resources.Active)))
                    {
                        clientModel.Value.SetIsDisable(false);

                        WebSocketServer.NotifyClient(clientModel.Key, "UnblockTerminal");
                        tuple.Item1.ShowOkPopup(Resources.ServiceMode, Resources.CommandSet);
                    }
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Lets the operator pick a cancelled kiosk order and runs OrdersObserver.OrderDeleted for
        /// it again.
        /// </summary>
        private void RepeatRefund((IViewManager, IReceiptPrinter) tuple)
        {
            PluginContext.Log.Info("RepeatRefund button pressed.");
            try
            {
                int choose;
                var ordersList = new List<string>();
                // Candidates are deleted regular orders plus cancelled delivery orders, narrowed
                // to those present in KioskOrderCache.
                var orders =
                    PluginContext.Operations.GetOrders(false, false)
                        .Where(x => x.Status == OrderStatus.Deleted)
                        .ToList();
                orders.AddRange(PluginContext.Operations.GetDeliveryOrders(false)
                    .Where(x => x.DeliveryStatus == Resto.Front.Api.Data.Brd.DeliveryStatus.CANCELLED));
                orders = orders.Where(x => FenvoDexPlugin.KioskOrderCache.Keys.Contains(x.Id)).ToList();
                // Only orders whose cached NotifyForRefund is false are offered. Their labels take
                // the form "{Order} #{Number}".
                foreach (var order in orders)
                    if (FenvoDexPlugin.KioskOrderCache.TryGetById(order.Id, out var kioskOrderData))
                        if (!kioskOrderData.NotifyForRefund)
                            ordersList.Add($"{Resources.Order} #{order.Number}");
                if (ordersList.Count > 0)
                {
                    choose = tuple.Item1.ShowChooserPopup(Resources.SelectOrder, ordersList);
                    if (choose == -1)
                        return;
                    PluginContext.Log.Info($"Choosed index {choose}");
                    // The choice is mapped back by number. For a label "Order #42",
                    // Split('#').Last() gives "42", which is compared with each order's
                    // Number.ToString(), and the first matching order is used.
                    OrdersObserver.OrderDeleted(orders.First(x => x.Number.ToString() == ordersList[choose].Split('#').Last()));
                }
                else
                {
                    PluginContext.Log.Info("No orders to repeat refund");
                    // When no order qualifies, the operator sees an error popup and nothing is
                    // run.
                    tuple.Item1.ShowErrorPopup(Resources.NoOrdersToRefund);
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }

        /// <summary>
        /// Sends the ReopenShift command to one chosen kiosk, then reports the cafe session as open
        /// through MenuChangeNotifier.
        /// </summary>
        private void ReopenShift((IViewManager, IReceiptPrinter) tuple)
        {
            try
            {
                // Works only while all cafe sessions are open. Otherwise an error message is added
                // under the FenvoDex source and no client is contacted.
                if (PluginContext.Operations.IsAllCafeSessionsOpen())
                {
                    var list = WebSocketServer.ConnectedClientsCache.GetAllItemsAsReadonly()
                        .Where(kvp => kvp.Value.ClientType == WebSocketClientType.Kiosk).ToList();
                    // The full list of kiosk clients is logged as JSON before the operator
                    // chooses.
                    PluginContext.Log.Warn($"Button [ReopenShift] pressed. Terminals: " +
                                           JsonConvert.SerializeObject(list));
                    var index = tuple.Item1.ShowChooserPopup(Resources.ChooseTerminals,
                        list.Select(kvp => kvp.Value.KioskName).ToList());
                    if (index == -1) return;
                    WebSocketServer.NotifyClient(list[index].Key, "ReopenShift");
                    // Runs only after the client has been notified. When the chooser is dismissed,
                    // neither step happens.
                    MenuChangeNotifier.ChangeCafeSessionState(CafeSessionState.open, "ReopenShift");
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
        /// Hands the work to MenuLoader.PlanReload. A failure is logged and shown as a warning
        /// message.
        /// </summary>
        private void ReloadMenu((IViewManager, IReceiptPrinter) tuple)
        {
            try
            {
                MenuLoader.PlanReload();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Caught Exception getting categories", e);
                PluginContext.Operations.AddWarningMessage(Resources.MessageErrorOnRenewMenu,
                    "FenvoDex");
            }
        }

        private void ReloadSettings((IViewManager, IReceiptPrinter) tuple)
        {
            try
            {
                // Settings are loaded first and the config storage is filled afterwards. If
                // LoadSettings throws, FillStorage does not run.
                GeneralSettingsLoader.LoadSettings();
                ConfigStorage.FillStorage();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Caught Exception reloading settings", e);
                PluginContext.Operations.AddWarningMessage(Resources.MessageErrorOnRenewMenu,
                    "FenvoDex");
            }
        }

        /// <summary>
        /// Disposing each registration removes the buttons and the payment-screen subscription.
        /// </summary>
        public void Dispose()
        {
            foreach (var disposable in _subscriptions)
            {
                disposable.Dispose();
            }
        }
    }
}
