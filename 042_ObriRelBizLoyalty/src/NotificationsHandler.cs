/*
 * Gives a guest double bonus cashback when an order is closed fully paid with the plugin's payment
 * type, and withdraws that extra amount when the order is reversed. Order updates and the move to
 * the payment screen look up the attached guest's main phone, wallet balance and loyalty-service
 * ids. They store that snapshot as JSON custom data keyed by the order id. When the order closes,
 * the snapshot is read back and the bonus balance is re-read after a delay. The growth since the
 * snapshot is credited a second time, and the amount is saved for a later storno. Handlers share
 * two dictionaries: order-to-guest ids, persisted under one custom data key and reloaded at
 * construction, and orders whose guest lookup failed. A list of closed order ids keeps the close
 * path from firing twice. Disposing ends every subscription.
 */
using ObriRel.BizLoyalty.DTOs;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ObriRel.BizLoyalty.Properties;
using Resto.Front.Api.OperationContexts;

namespace ObriRel.BizLoyalty
{
    public class NotificationsHandler : IDisposable
    {
        /// <summary>
        /// Custom data key holding the order-id to guest-id map as JSON, while each order's
        /// snapshot is stored under that order's own id string.
        /// </summary>
        const string BizLoyaltyPluginCustomKey = "BizLoyaltyPluginCustomerIds";
        private readonly CompositeDisposable _subscribers;
        /// <summary>
        /// Orders whose guest lookup failed, mapped to the guest id tried at that time. Both
        /// order-update filters skip such an order while its first guest id still equals the stored
        /// one, so a failing lookup is retried only after the guest on the order changes. The
        /// payment-screen path and guest removal clear the entry.
        /// </summary>
        private Dictionary<Guid, Guid> _notFoundGuestIds = new Dictionary<Guid, Guid>();
        /// <summary>
        /// Ids of orders known to be closed. The constructor seeds it from the terminal's closed
        /// orders, and the close subscription adds each order before OnOrderClosed runs, so further
        /// Updated events for a closed order cannot start a second accrual.
        /// </summary>
        private List<Guid> _closedOrdersIds;
        /// <summary>
        /// Order id to first guest id, written back to custom data on every change so it survives a
        /// restart. UpdateOrder compares against it so guest details are re-fetched only when the
        /// guest attached to an order is new or different.
        /// </summary>
        private Dictionary<Guid, Guid> _customerIds = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Minutes a newly registered guest's accrual waits before re-reading the balance. The
        /// constructor raises any value below 5 to 5, so a setting of 3 becomes 5 and an error is
        /// logged, while 10 is kept.
        /// </summary>
        private int _doubleBonusInterval = Settings.Default.DoubleBonusInterval;
        private string _bonusWalletName = Settings.Default.BonusWalletName;
        private bool _logging = Settings.Default.FullLogging;
        /// <summary>
        /// Comment sent with both the refill and the withdraw request.
        /// </summary>
        private string _comment = "Двойной кешбэк";


        public NotificationsHandler()
        {
            if (!int.TryParse(_doubleBonusInterval.ToString(), out int interval) || interval < 5)
            {
                _doubleBonusInterval = 5;
                PluginContext.Log.Error("The DoubleBonusInterval parameter cannot be less than 5 minutes. The default value will be set.");
            }

            // Orders already closed when the handler is created are recorded here, so updates to
            // them are filtered out of the close path.
            _closedOrdersIds = PluginContext.Operations
                                     .GetOrders(false, true)
                                     .Where(i => i.Status == OrderStatus.Closed)
                                     .Select(o => o.Id)
                                     .ToList();
               
            // Restores the map saved by an earlier session; if the key has no data the map stays
            // empty.
            var savedCustomerIdsJson = PluginContext.Operations.TryGetCustomData(BizLoyaltyPluginCustomKey);
            if (savedCustomerIdsJson != null)
            {
                _customerIds = JsonConvert.DeserializeObject<Dictionary<Guid, Guid>>(savedCustomerIdsJson);
            }

            // The first subscription sends Updated events for open orders last changed on this
            // terminal to UpdateOrder, skipping orders whose failed guest is unchanged. The close
            // subscription adds more conditions: the order is not already recorded as closed, and
            // it has a snapshot under its id. The Do step records the id before OnOrderClosed.
            // Deletion and storno have their own handlers. All five subscriptions are grouped so
            // Dispose ends them together.
            _subscribers = new CompositeDisposable
            {
                PluginContext.Notifications
                    .OrderChanged
                    .Where(e => e.EventType == EntityEventType.Updated)
                    .Select(e => e.Entity)
                    .Where(o => !_notFoundGuestIds.ContainsKey(o.Id) ||
                                _notFoundGuestIds[o.Id] != GetCustomerId(o))
                    .Where(o => o.LastChangedTerminalId.Equals(PluginContext.Operations.GetHostTerminal().Id))
                    .Where(o => o.Status != OrderStatus.Closed && o.Status != OrderStatus.Deleted)
                    .Subscribe(UpdateOrder),

                PluginContext.Notifications.NavigatingToPaymentScreen
                    .Subscribe(FetchCustomerInfoForPayment),
                
                PluginContext.Notifications
                    .OrderChanged
                    .Where(e => e.EventType == EntityEventType.Updated)
                    .Select(e => e.Entity)
                    .Where(o => !_closedOrdersIds.Contains(o.Id))
                    .Where(o => !_notFoundGuestIds.ContainsKey(o.Id) ||
                                _notFoundGuestIds[o.Id] != GetCustomerId(o))
                    .Where(o => o.LastChangedTerminalId.Equals(PluginContext.Operations.GetHostTerminal().Id))
                    .Where(o => !string.IsNullOrEmpty(PluginContext.Operations.TryGetCustomData(o.Id.ToString())))
                    .Where(o => o.Status == OrderStatus.Closed)
                    .Do(o => { _closedOrdersIds.Add(o.Id);})
                    .Subscribe(OnOrderClosed),

                PluginContext.Notifications.BeforeDeleteOrder.Subscribe(OnDeleteOrder),

                PluginContext.Notifications.OrderStorned.Subscribe(OnReturnOrder)
            };
        }

        private void ButtonBiz((IOrder order, IOperationService operationService, IViewManager viewManager) tuple)
        {
            var data = PluginContext.Operations.TryGetCustomData(BizLoyaltyPluginCustomKey);
            PluginContext.Log.Error("CustomData: " + data);
        }

        /// <summary>
        /// Keeps the per-order snapshot in step with the attached guest. With a guest, details are
        /// fetched only when the map has no entry for the order or holds a different guest; then
        /// the map is updated and persisted. Without a guest, the failure mark is cleared, and if a
        /// guest had been recorded, the snapshot and map entry are removed.
        /// </summary>
        private void UpdateOrder(IOrder order)
        {
            try
            {
                if (order.CustomerIds.Any())
                {
                    var customerId = GetCustomerId(order);
                    // Example: order A is first seen with guest G, the map lacks A, so the
                    // snapshot is fetched and stored and A→G is added. A later update still with G
                    // skips both steps; switching to guest H fetches again and replaces the entry.
                    if (!_customerIds.ContainsKey(order.Id) || _customerIds[order.Id] != customerId)
                    {
                        var customerData = GetCustomerInfo(order);
                        if (customerData != null)
                        {
                            PluginContext.Operations.AddOrUpdateCustomData(order.Id.ToString(), JsonConvert.SerializeObject(customerData));
                            PluginContext.Log.Info($"[UpdateOrder] The guest {customerData.Phone} is eligible for double cashback upon closing order №{order.Number} with the payment type '{BizLoyaltyPlugin.BizLoyaltyPaymentType.Name}'");
                            PluginContext.Operations.AddNotificationMessage($"Гостю {customerData.Phone} доступно двойное начисление кешбэка при закрытии заказа №{order.Number} с типом оплаты '{BizLoyaltyPlugin.BizLoyaltyPaymentType.Name}'", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                        }
                        else
                        {
                            // A null snapshot is treated as a failure so the catch block below
                            // runs its cleanup.
                            throw new Exception();
                        }
                    }

                    if (!_customerIds.ContainsKey(order.Id))
                    {
                        _customerIds.Add(order.Id, customerId);
                        PluginContext.Operations.AddOrUpdateCustomData(BizLoyaltyPluginCustomKey, JsonConvert.SerializeObject(_customerIds));
                    }
                    else if (_customerIds[order.Id] != customerId)
                    {
                        _customerIds[order.Id] = customerId;
                        PluginContext.Operations.AddOrUpdateCustomData(BizLoyaltyPluginCustomKey, JsonConvert.SerializeObject(_customerIds));
                    }
                }
                else
                {
                    // No guest on the order any more, so a stale failure mark must not block the
                    // next lookup once a guest is added again.
                    RemoveFromNotFoundGuestIds(order);
                    if (_customerIds.ContainsKey(order.Id))
                    {
                        TryRemoveClientCustomData(order);
                        RemoveFromCustomerIds(order);
                        _customerIds.Remove(order.Id);
                        PluginContext.Operations.AddOrUpdateCustomData(BizLoyaltyPluginCustomKey, JsonConvert.SerializeObject(_customerIds));
                    }
                }
            }
            catch (Exception ex)
            {
                // Full exception details are logged only with FullLogging on; the operator always
                // gets the error message. Removing the snapshot means the close subscription,
                // which needs custom data, will not fire for this order. Recording the failure
                // suppresses retries until the guest changes.
                if (_logging)
                    PluginContext.Log.Error(GetInnerException(ex), ex);
                LogDoubleCashbackError(order);
                TryRemoveClientCustomData(order);
                AddIfCustomerIdNotFound(order);
                RemoveFromCustomerIds(order);
            }
        }

        /// <summary>
        /// Takes a fresh snapshot each time the payment screen opens, whatever the map holds, so
        /// the balance-before value is as close to payment as possible. A guest linked to the
        /// loyalty service for whom no id came back is treated as a connection failure. An unlinked
        /// guest still gets a snapshot, with a popup saying it is not yet synchronized. Dropping
        /// the map entry afterwards makes the next UpdateOrder fetch again.
        /// </summary>
        private void FetchCustomerInfoForPayment((IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager, INavigatingToPaymentScreenOperationContext context) tuple)
        {
            try
            {
                var order = tuple.order;
                if (!order.CustomerIds.Any())
                    return;
                var customData = GetCustomerInfo(order);
                var customer = PluginContext.Operations.TryGetClientById(GetCustomerId(order));
                // A Guid.Empty loyalty id on the client marks a guest not yet registered with the
                // loyalty service, so an empty id in the snapshot is expected for such a guest.
                var isGuestWithoutBiz = customer.IikoBizId == Guid.Empty;

                if (customData.Id == Guid.Empty && !isGuestWithoutBiz)
                {
                    throw new Exception("There may be no internet connection. Double cashback could not be credited.");
                }

                if (customData != null)
                {
                    var phone = customData.Phone;
                    var orderNumber = order.Number.ToString();
                    var paymentTypeName = BizLoyaltyPlugin.BizLoyaltyPaymentType.Name;
                    // The snapshot counts as synchronized only when the customer lookup returned
                    // an id.
                    var isSynchronized = customData.Id != Guid.Empty;

                    var confirmationMessage = $"Гостю {phone} доступно двойное начисление кешбэка при закрытии заказа №{orderNumber} с типом оплаты '{paymentTypeName}'";
                    var logMessage = $"[FetchCustomerInfoForPayment] The guest {phone} is eligible for double cashback upon closing order №{orderNumber} with the payment type '{paymentTypeName}'";
                    
                    if (!isSynchronized)
                    {
                        confirmationMessage = $"Гость {phone} был успешно добавлен в заказ №{orderNumber}, однако его данные еще не синхронизированы с iiko.biz.";
                        logMessage = $"[FetchCustomerInfoForPayment] The guest {phone} has been successfully added to order №{orderNumber}, however, their data has not yet been synchronized with iiko.biz.";
                    }

                    tuple.viewManager.ShowOkPopup("BizLoyalty", confirmationMessage);

                    if (isSynchronized)
                        PluginContext.Log.Info(logMessage);
                    else
                        PluginContext.Log.Warn(logMessage);

                    RemoveFromNotFoundGuestIds(order);
                    PluginContext.Operations.AddOrUpdateCustomData(order.Id.ToString(), JsonConvert.SerializeObject(customData));
                    RemoveFromCustomerIds(tuple.order);
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                if (_logging)
                    PluginContext.Log.Error(GetInnerException(ex), ex);
                LogDoubleCashbackError(tuple.order);
                TryRemoveClientCustomData(tuple.order);
                AddIfCustomerIdNotFound(tuple.order);
                RemoveFromCustomerIds(tuple.order);
            }
        }

        /// <summary>
        /// Builds a snapshot from two services. The guest's main phone is taken first, and its
        /// absence throws. The POS API gives the current balance of the wallet named by
        /// BonusWalletName, and a customer lookup by phone gives the customer id and that wallet's
        /// id. The method returns null when the user info is missing or no wallet has that name;
        /// the second case also posts an error message.
        /// </summary>
        private CustomerData GetCustomerInfo(IOrder order)
        {
            var customerId = GetCustomerId(order);

            PluginContext.Log.Info($"Requesting guest details for order number {order.Number}");
            var customer = PluginContext.Operations.TryGetClientById(customerId);
            var mainPhone = GetPhone(customer) ?? throw new Exception("Не удалось найти номер телефона у гостя");
            // Blocks on .Result. Errors come out wrapped in AggregateException, which is why
            // GetInnerException unwraps to the innermost message.
            var userInfoWallets = BizLoyaltyPlugin.POSApiClient.GetUserInfo(mainPhone).Result;
            if (userInfoWallets == default)
            {
                return null;
            }

            if (!userInfoWallets.UserWallets.Any(i => i.Name == _bonusWalletName))
            {
                PluginContext.Operations.AddErrorMessage($"Не удалось найти кошелек гостя {mainPhone} для начисления двойного кешбэка.", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                PluginContext.Log.Error($"Failed to find the wallet '{_bonusWalletName}' for guest {mainPhone} to credit double cashback.");

                return null;
            }

            // The balance of the first wallet with the configured name; it becomes the baseline
            // that OnOrderClosed subtracts from.
            var balanceBeforeTransactions = userInfoWallets?.UserWallets?.FirstOrDefault(i => i.Name == _bonusWalletName)?.Balance ?? 0;

            var customerInfo = BizLoyaltyPlugin.ApiClientService.GetCustomerInfo(mainPhone, "phone").Result;
            var walletId = customerInfo?.WalletBalances.FirstOrDefault(i => i.Name == _bonusWalletName)?.Id;
            // When the customer lookup returns nothing, the id becomes Guid.Empty. A null nullable
            // Guid turns into an empty string, so WalletId is empty too, which OnOrderClosed later
            // fills in.
            customerId = customerInfo?.Id ?? Guid.Empty;

            // The last argument is true exactly when no customer id came back.
            return new CustomerData(customerId, mainPhone, balanceBeforeTransactions, walletId.ToString(), customerId == Guid.Empty);
        }

        /// <summary>
        /// Runs on the thread pool so the long delay does not hold up notification delivery. It
        /// checks that a guest is attached and every payment uses the plugin's payment type, then
        /// reads the snapshot. It waits so the regular accrual from closing reaches the balance,
        /// re-reads the snapshot and the current balance, fills in any missing ids, and credits the
        /// difference. Any exception posts an error and removes the snapshot.
        /// </summary>
        private void OnOrderClosed(IOrder order)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (!order.CustomerIds.Any())
                    {
                        PluginContext.Operations.AddWarningMessage($"Двойной кешбэк не будет начислен, так как к заказу не привязан гость. Номер заказа: {order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                        PluginContext.Log.Info($"Double cashback cannot be credited as a guest is not attached to the order. Order number: {order.Number}");
                        // Quiet removal: the false flag suppresses the guest-unsubscribed warning
                        // because a more specific warning was just shown.
                        TryRemoveClientCustomData(order, false);
                        RemoveFromCustomerIds(order);

                        PluginContext.Log.Info(order.Id.ToString());
                        return;
                    }

                    // Every payment must use the plugin's payment type; a single other payment
                    // type cancels the accrual.
                    if (!order.Payments.All(p => p.Type.Equals(BizLoyaltyPlugin.BizLoyaltyPaymentType)))
                    {
                        PluginContext.Operations.AddWarningMessage($"Двойной кешбэк не будет начислен, так как заказ не был полностью оплачен с типом оплаты '{BizLoyaltyPlugin.BizLoyaltyPaymentType.Name}'. Номер заказа: {order.Number}.", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                        PluginContext.Log.Info($"Double cash back will not be credited as the order was not fully paid with the payment type '{BizLoyaltyPlugin.BizLoyaltyPaymentType.Name}'. Order number: {order.Number}.");
                        TryRemoveClientCustomData(order, false);
                        RemoveFromCustomerIds(order);

                        return;
                    }

                    var customerData = GetCustomerData(order);
                    var customer = PluginContext.Operations.TryGetClientById(GetCustomerId(order));
                    var phone = GetPhone(customer);
                    // The guest is linked to the loyalty service but the snapshot has no id, so
                    // the lookup failed rather than the guest being new.
                    if (customerData.Id == Guid.Empty && customer.IikoBizId != Guid.Empty)
                    {
                        TryRemoveClientCustomData(order, false);
                        throw new Exception("There may be no internet connection. Double cashback could not be credited.");
                    }

                    if (customerData.IsNewGuest)
                    {
                        // With an interval of 5 this waits 5 × 60 × 1000 = 300000 ms, giving a
                        // newly registered guest time to reach the loyalty service; known guests
                        // wait 5 seconds.
                        await Task.Delay(_doubleBonusInterval * 60 * 1000);
                    } else
                    {
                        await Task.Delay(5000);
                    }

                    // Read again because a delete or storno handler may have removed the snapshot
                    // during the wait, which cancels the accrual.
                    customerData = GetCustomerData(order);
                    if (customerData == null)
                    {
                        TryRemoveClientCustomData(order, false);
                        RemoveFromCustomerIds(order);

                        return;
                    }

                    PluginContext.Log.Info($"Trying to accrue double cashback for order number {order.Number}.");

                    // The phone comes from the client record read before the wait, not from the
                    // snapshot.
                    var userInfoWallets = await BizLoyaltyPlugin.POSApiClient.GetUserInfo(phone);

                    var balanceAfterTransactions = userInfoWallets?.UserWallets?.FirstOrDefault(i => i.Name == _bonusWalletName)?.Balance ?? 0;
                    var balanceBeforeTop = customerData.BalanceBeforeTopUp;

                    // A guest who was new at snapshot time should exist in the loyalty service by
                    // now, so the ids are looked up again. The snapshot is saved with IsNewGuest
                    // cleared so a storno can withdraw.
                    if (string.IsNullOrEmpty(customerData.WalletId) || customerData.Id == Guid.Empty)
                    {
                        var customerInfo = BizLoyaltyPlugin.ApiClientService.GetCustomerInfo(phone, "phone").Result ?? throw new Exception("Unable to find data for guest " + phone);
                        var walletId = customerInfo.WalletBalances.FirstOrDefault(i => i.Name == _bonusWalletName)?.Id;
                        if (!walletId.HasValue)
                            throw new Exception("Unable to find data for guest " + phone);

                        customerData.WalletId = walletId.Value.ToString();
                        customerData.Id = customerInfo.Id;
                        customerData.IsNewGuest = false;
                        PluginContext.Operations.AddOrUpdateCustomData(order.Id.ToString(), JsonConvert.SerializeObject(customerData));
                    }

                    // Example: snapshot balance 100, balance after closing 130, so deltaBonus is
                    // 30. Crediting 30 more leaves 160, which doubles the accrual. If the balance
                    // did not grow, nothing is credited.
                    if (balanceBeforeTop < balanceAfterTransactions)
                    {
                        var deltaBonus = balanceAfterTransactions - balanceBeforeTop;
                        // TopUpAmount is saved before the refill call, so OnReturnOrder can
                        // withdraw this exact amount later. If the refill fails, the saved amount
                        // is cleared so a later storno withdraws nothing.
                        customerData.TopUpAmount = deltaBonus;
                        PluginContext.Operations.AddOrUpdateCustomData(order.Id.ToString(), JsonConvert.SerializeObject(customerData));

                        if (await BizLoyaltyPlugin.ApiClientService.RefillBalance(customerData.Id.ToString(), customerData.WalletId, deltaBonus, _comment))
                        {
                            PluginContext.Operations.AddNotificationMessage($"Двойной кешбэк успешно начислен. Номер заказа: {order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                            PluginContext.Log.Info($"Double cashback successfully credited. Order number: {order.Number}");
                        }
                        else
                        {
                            customerData.TopUpAmount = decimal.Zero;
                            PluginContext.Operations.AddOrUpdateCustomData(order.Id.ToString(), JsonConvert.SerializeObject(customerData));
                            PluginContext.Operations.AddErrorMessage($"Не удалось начислить двойной кешбэк. Номер заказа: {order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                            PluginContext.Log.Info($"Failed to credit double cashback. Order number: {order.Number}");
                        }

                        // With FullLogging on, the final balance is logged for comparison with the
                        // baseline.
                        if (_logging)
                            await GetBalanceAfterTransactions(phone, balanceBeforeTop, order.Number);
                    }
                    else
                    {
                        PluginContext.Operations.AddWarningMessage($"Двойной кешбэк не будет начислен, так как в заказе не было накоплений бонусов. Номер заказа: {order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                        PluginContext.Log.Info($"Double cashback will not be credited, since there were no bonus accumulations in the order. Order number: {order.Number}");
                    }

                    // Only the map entry is dropped here; the snapshot stays so OnReturnOrder can
                    // read TopUpAmount.
                    RemoveFromCustomerIds(order);
                }
                catch (Exception ex)
                {
                    PluginContext.Operations.AddErrorMessage($"Не удалось начислить двойной кешбэк. Номер заказа: {order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                    PluginContext.Log.Error(GetInnerException(ex), ex);
                    // With the snapshot removed, a later storno of this order finds no data and
                    // withdraws nothing.
                    TryRemoveClientCustomData(order);
                    RemoveFromCustomerIds(order);
                }
            });
        }

        /// <summary>
        /// Withdraws the credited amount when an order is reversed. This requires a snapshot, an
        /// attached guest, every payment of the plugin's type, and no recorded lookup failure.
        /// Snapshots still marked as a new guest, or with TopUpAmount zero, are skipped. The
        /// withdraw call blocks on Result, and the method's own catch handles failures because an
        /// async void method cannot pass them to its caller.
        /// </summary>
        private async void OnReturnOrder((IOrder order, Guid responsibleUserId, IUser user) tuple)
        {
            try
            {
                var order = tuple.order;
                var customerData = GetCustomerData(tuple.order);
                var customer = PluginContext.Operations.TryGetClientById(GetCustomerId(order));
                if (customerData != null && order.CustomerIds.Any() && order.Payments.All(p => p.Type.Equals(BizLoyaltyPlugin.BizLoyaltyPaymentType)) && !_notFoundGuestIds.ContainsKey(tuple.order.Id))
                {
                    // This early return drops the map entry but leaves the snapshot in custom
                    // data.
                    if (customerData.IsNewGuest || customerData.TopUpAmount == decimal.Zero)
                    {
                        PluginContext.Operations.AddWarningMessage($"Двойной кешек по данному заказу не был выполнен, возврат средств не будет произведен. Номер заказа: {order.Number}.", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                        PluginContext.Log.Info($"Double cashback for this order was not completed, no refund will be made. Order number: {order.Number}.");

                        RemoveFromCustomerIds(order);
                        return;
                    }

                    PluginContext.Log.Info($"Attempt to return double cashback for order number {order.Number}.");

                    // Withdraws exactly the TopUpAmount saved before the refill, not a recomputed
                    // difference.
                    if (BizLoyaltyPlugin.ApiClientService.WithdrawBalance(customerData.Id.ToString(), customerData.WalletId, customerData.TopUpAmount, _comment).Result)
                    {
                        PluginContext.Operations.AddNotificationMessage($"Возврат двойного кешбэка успешно выполнен. Номер заказа: {order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                        PluginContext.Log.Info($"Refund has been successfully processed for order number {order.Number}.");
                    }
                    else
                    {
                        PluginContext.Operations.AddErrorMessage($"Не удалось выполнить возврат двойного кешбэка. Номер заказа: {order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                        PluginContext.Log.Info($"Failed to process double cashback refund. Order number {order.Number}");
                    }

                    if (_logging)
                        await GetBalanceAfterTransactions(customerData.Phone, customerData.BalanceBeforeTopUp, order.Number);
                    
                }
                else
                {
                    PluginContext.Operations.AddWarningMessage($"Двойной кешбек по данному заказу не был выполнен, возврат средств не будет произведен. Номер заказа: {order.Number}.", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                    PluginContext.Log.Info($"Double cashback for this order was not completed, no refund will be made. Order number: {order.Number}.");
                }


                // Removing the snapshot afterwards means a repeated storno takes the no-refund
                // branch.
                RemoveFromCustomerIds(order);
                TryRemoveClientCustomData(order, false);
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage($"Не удалось выполнить возврат двойного кешбэка. Номер заказа: {tuple.order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                PluginContext.Log.Error(GetInnerException(ex), ex);
                TryRemoveClientCustomData(tuple.order);
                RemoveFromCustomerIds(tuple.order);
            }
        }

        /// <summary>
        /// Deleting an order drops its snapshot, with the unsubscribed warning if one existed, and
        /// its map entry, so a later close or storno has nothing to act on.
        /// </summary>
        private void OnDeleteOrder((IOrder order, IUser user, IViewManager viewManager) tuple)
        {
            TryRemoveClientCustomData(tuple.order);
            RemoveFromCustomerIds(tuple.order);
        }


        /// <summary>
        /// Only the first attached guest counts; an order without guests gives Guid.Empty.
        /// </summary>
        private Guid GetCustomerId(IOrder order)
        {
            return order.CustomerIds.FirstOrDefault();
        }

        /// <summary>
        /// Null when the client, its phone list or a main phone is missing.
        /// </summary>
        private static string GetPhone(IClient customer) => customer?.Phones?.FirstOrDefault(p => p.IsMain)?.Value;

        /// <summary>
        /// Records or refreshes the guest id whose lookup failed, so the update filters skip the
        /// order until a different guest is attached.
        /// </summary>
        private void AddIfCustomerIdNotFound(IOrder order)
        {
            if (!_notFoundGuestIds.ContainsKey(order.Id))
            {
                _notFoundGuestIds.Add(order.Id, GetCustomerId(order));
            }
            else if (_notFoundGuestIds.ContainsKey(order.Id) && _notFoundGuestIds[order.Id] != GetCustomerId(order))
            {
                _notFoundGuestIds[order.Id] = GetCustomerId(order);
            }
        }

        /// <summary>
        /// The warning is shown only when a snapshot actually existed and the flag is true; the
        /// close and return paths pass false for silent cleanup.
        /// </summary>
        private void TryRemoveClientCustomData(IOrder order, bool unsubscriptionNotification = true)
        {
            var customData = PluginContext.Operations.TryGetCustomData(order.Id.ToString());
            if (!string.IsNullOrEmpty(customData))
            {
                if (unsubscriptionNotification)
                {
                    PluginContext.Operations.AddWarningMessage($"Гость был отвязан от заказа. Номер заказа: {order.Number}", "BizLoyalty", BizLoyaltyPlugin.timeOut);
                    PluginContext.Log.Info($"The guest has been unsubscribed from the order. Order number: {order.Number}");
                }

                PluginContext.Operations.TryRemoveCustomData(order.Id.ToString());
            }
        }

        /// <summary>
        /// Null when the order has no stored snapshot.
        /// </summary>
        private CustomerData GetCustomerData(IOrder order)
        {
            var customData = PluginContext.Operations.TryGetCustomData(order.Id.ToString());
            if (!string.IsNullOrEmpty(customData))
                return JsonConvert.DeserializeObject<CustomerData>(customData);
            return null;
        }

        private void RemoveFromNotFoundGuestIds(IOrder order)
        {
            if (_notFoundGuestIds.ContainsKey(order.Id))
            {
                _notFoundGuestIds.Remove(order.Id);
            }
        }

        /// <summary>
        /// Persists the map after each removal so the stored copy matches memory.
        /// </summary>
        private void RemoveFromCustomerIds(IOrder order)
        {
            if (_customerIds.ContainsKey(order.Id))
            {
                _customerIds.Remove(order.Id);
                PluginContext.Operations.AddOrUpdateCustomData(BizLoyaltyPluginCustomKey, JsonConvert.SerializeObject(_customerIds));
            }
        }

        /// <summary>
        /// Diagnostic only: it waits 5 seconds for the transaction to reach the service, then logs
        /// the wallet balance, or 0 if the wallet is missing.
        /// </summary>
        private async Task GetBalanceAfterTransactions(string mainPhone, decimal previousBalance, int orderNumber)
        {
            await Task.Delay(5000);

            var userInfoWallets = await BizLoyaltyPlugin.POSApiClient.GetUserInfo(mainPhone);
            var currentBalance = userInfoWallets?.UserWallets?.FirstOrDefault(i => i.Name == _bonusWalletName)?.Balance ?? 0;

            PluginContext.Log.Info($"Guest {mainPhone}. Balance before top up: {previousBalance}. Balance after transactions:  {currentBalance}. Order number: {orderNumber}");
        }

        private static void LogDoubleCashbackError(IOrder order)
        {
            PluginContext.Operations.AddErrorMessage($"Не удалось получить данные о госте для начисления двойного кешбэка. Номер заказа: {order.Number}.", "BizLoyalty", BizLoyaltyPlugin.timeOut);
            PluginContext.Log.Error($"Unable to retrieve guest details for double cashback. Order number: {order.Number}.");
        }

        /// <summary>
        /// Follows the InnerException chain to the deepest exception, so a failure raised through
        /// Result inside an AggregateException is logged with the underlying message.
        /// </summary>
        private static string GetInnerException(Exception ex)
        {
            if (ex.InnerException != null)
                return GetInnerException(ex.InnerException);
            return ex.Message;
        }

        /// <summary>
        /// Ends all notification subscriptions; tasks already started by OnOrderClosed keep
        /// running.
        /// </summary>
        public void Dispose()
        {
            _subscribers?.Dispose();
        }
    }
}
