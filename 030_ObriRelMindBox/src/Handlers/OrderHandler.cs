/*
 * Sends front-end order events to MindBoxPlugin.MindBoxApiClient. The constructor records the
 * orders that are already closed and then subscribes to order events. An order turning Closed is
 * sent as an anonymous or authorized order built from its stored MindBoxCustomerInfo data, while
 * deletion and storno go through CancelPayment. The static _closedOrdersIds and RefundedOrders
 * lists, shared by every instance, keep an order from being closed or cancelled twice.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using ObriRel.MindBox.DTOs;
using ObriRel.MindBox.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ObriRel.MindBox.Handlers
{
    public class OrderHandler : IDisposable
    {
        private readonly CompositeDisposable _subscribers;

        public OrderHandler()
        {
            // Seeded first, so orders closed before start-up are filtered out of later update
            // events. This replaces the static list for all instances.
            _closedOrdersIds = PluginContext.Operations.GetOrders(false, true)
                .Where(i => i.Status == OrderStatus.Closed)
                .Select(o => o.Id)
                .ToList();

            var disposables = new CompositeDisposable();

            // Lets through updates to unrecorded orders that carry MindBoxCustomerInfo data and
            // are now Closed. Do records the id before OnOrderClosed runs, so repeat updates are
            // filtered out even if reporting fails.
            disposables.Add(
                PluginContext.Notifications.OrderChanged
                .Where(e => e.EventType == EntityEventType.Updated)
                .Select(e => e.Entity)
                .Where(o => !_closedOrdersIds.Contains(o.Id))
                .Where(o => !string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(o, "MindBoxCustomerInfo")))
                .Where(o => o.Status == OrderStatus.Closed)
                .Do(o => _closedOrdersIds.Add(o.Id))
                .Subscribe(OnOrderClosed)
            );

            disposables.Add(
                PluginContext.Notifications.BeforeDeleteOrder.Subscribe(OrderDeleted)
            );

            disposables.Add(
                PluginContext.Notifications.OrderStorned.Subscribe(OnReturnOrder)
            );

            _subscribers = disposables;
        }

        /// <summary>
        /// CancelPayment's unclosed-order check does not cover the OnReturnOrder tag, so a storno
        /// proceeds even for an order missing from _closedOrdersIds.
        /// </summary>
        private void OnReturnOrder((IOrder order, Guid, Resto.Front.Api.Data.Security.IUser) tuple)
        {
            try
            {
                CancelPayment(tuple.order, "OnReturnOrder");
            }
            catch (Exception ex)
            {
                // Logged and swallowed so errors do not escape into the notification stream.
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Ids of orders whose status change got a non-null answer, shared across instances.
        /// </summary>
        public static readonly List<Guid> RefundedOrders = new List<Guid>();
        /// <summary>
        /// Closed order ids; CancelPayment uses this list to tell closed orders from open ones.
        /// </summary>
        private static List<Guid> _closedOrdersIds = new List<Guid>();
        private static readonly bool _fullLogging = Settings.Default.FullLogging;

        public void OnOrderClosed(IOrder order)
        {
            try
            {
                var operationId = Guid.NewGuid();
                // Parses the stored customer info; the subscription filter has already ensured it
                // is non-empty.
                var customerInfo =
                    JsonConvert.DeserializeObject<CustomerInfoResponse>(
                        PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxCustomerInfo"));

                if (_fullLogging)
                {
                    var json = JsonConvert.SerializeObject(
                        customerInfo,
                        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                    PluginContext.Log.Info($"Closing order: number = {order.Number}, id = {order.Id}\n" + json);
                }

                CustomerInfoResponse responseOrder;

                // A null Customer sends an anonymous order with just the stored total price.
                if (customerInfo.Customer == null)
                {
                    var request = new CustomerOrderRequest(order, customerInfo.Order.TotalPrice, true);
                    responseOrder = MindBoxPlugin.MindBoxApiClient.CreateAnonymousOrder(request, operationId);
                }
                else
                {
                    var coupon = customerInfo.Order.Coupons
                        ?.FirstOrDefault()?.Ids[Settings.Default.CodePropName] ?? "";

                    var balance = Helpers.GetBalance(customerInfo);

                    // The bonus amount is the first stored entry's amount, else 0; e.g. one entry
                    // of 150 sends 150, and a null list sends 0.
                    var request = new CustomerOrderRequest(
                        order,
                        customerInfo.Customer.MobilePhone,
                        balance.BalanceType,
                        customerInfo.Order.BonusPoints?.FirstOrDefault()?.Amount ?? 0,
                        customerInfo.Order.TotalPrice,
                        true,
                        coupon);

                    responseOrder = MindBoxPlugin.MindBoxApiClient.CreateAuthorizedOrder(request, operationId);
                }

                if (responseOrder != null)
                {
                    PluginContext.Log.Info(
                        $"Order number {order.Number}[{order.Id}] closed. " + 
                        $"Status {responseOrder.Status}[{responseOrder.Order.ProcessingStatus}]");
                }
            }
            catch (Exception ex)
            {
                // Logged as a warning. The id stays recorded as closed, so later updates do not
                // retry.
                PluginContext.Log.Warn(
                    $"Error closing order number {order.Number}[{order.Id}].\n{ex.Message}\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// The OrderDeleted tag makes CancelPayment return early for an order not in
        /// _closedOrdersIds.
        /// </summary>
        public void OrderDeleted((IOrder order, Resto.Front.Api.Data.Security.IUser, Resto.Front.Api.UI.IViewManager) tuple)
        {
            try
            {
                CancelPayment(tuple.order, "OrderDeleted");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Checks run in order: already refunded, then an unclosed order for the deletion or
        /// cancel-operation sources, then no stored info or no customer. Only after all three is
        /// ChangeStatus called.
        /// </summary>
        public static void CancelPayment(IOrder order, string source)
        {
            // Skips when this order, or the one it reverses via StornedOrderId, is already in
            // RefundedOrders.
            if (RefundedOrders.Contains(order.Id)
                || (order.StornedOrderId.HasValue && RefundedOrders.Contains(order.StornedOrderId.Value)))
            {
                PluginContext.Log.Warn($"CancelPayment skipped: Order #{order.Number}[{order.Id}] is already refunded or has a refunded related order. Source: {source}");
                return;
            }

            // E.g. deleting an open order logs a warning and sends nothing.
            if (!_closedOrdersIds.Contains(order.Id) && (source == "OrderDeleted" || source == "CancelPaymentOperation"))
            {
                PluginContext.Log.Warn($"CancelPayment operation completed for Order #{order.Number} ({order.Id}): The order was successfully deleted");
                return;
            }

            var customerInfoString = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxCustomerInfo");
            if (string.IsNullOrEmpty(customerInfoString)) return;

            var customerInfo = JsonConvert.DeserializeObject<CustomerInfoResponse>(customerInfoString);
            if (customerInfo.Customer == null) return;

            PluginContext.Log.Info($"Send CancelPayment [{source}]. Order #{order.Number}[{order.Id}][{order.StornedOrderId}]");

            // A storno sends the reversed order's id; e.g. StornedOrderId A sends A, and a plain
            // order sends its own Id.
            var orderGuid = order.StornedOrderId ?? order.Id;
            var request = new ChangeStatusRequest(orderGuid.ToString());

            // Only a non-null answer marks the refund, and it stores this order's own Id, not the
            // id sent.
            if (MindBoxPlugin.MindBoxApiClient.ChangeStatus(request) != null)
            {
                RefundedOrders.Add(order.Id);
            }

            PluginContext.Log.Info($"Successfully cancelled payment for order #{order.Number}([{order.Id}][{order.StornedOrderId}])");
        }

        public void Dispose()
        {
            _subscribers?.Dispose();
        }
    }
}
