/*
 * Rewrites an order's external number once, just before its first service cheque is printed, and
 * builds the public status link for an order. The cheque handler puts the prefix before the order
 * number and keeps any existing external number after a bar. It then records the order id so later
 * cheques for the same order are skipped.
 */
using System;
using System.Collections.Generic;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using ObriRel.WebArrivals.Properties;
using System.Threading;


namespace ObriRel.WebArrivals.Services
{
    public class OrdersExternalNumberHandler : IOrdersExternalNumberHandler
    {
        private readonly ILog _log;
        private readonly IExternalNumberChangedOrdersCache _cache;
        private readonly IDisposable _subscription;


        public OrdersExternalNumberHandler(ILog log, IExternalNumberChangedOrdersCache cache)
        {
            _log = log;
            _cache = cache;

            _subscription = PluginContext.Notifications.BeforeServiceCheque.Subscribe(OnServiceChequePrinted);
        }

        public string GenerateOrderStatusUrl(IOrder order)
        {
            var externalNumber = TryGetExternalOrderNumber(order);

            // With the setting off or no external number, order 15 yields number=15. Otherwise the
            // stored external number goes in, prefix included.
            return
                $"{Settings.Default.BaseAddress}order/status/info?orgId={WebArrivalsPlugin.OrganizationId}&id={order.Id}&number={externalNumber ?? order.Number.ToString()}";
        }

        public string TryGetExternalOrderNumber(IOrder order)
        {
            // Blocks the calling thread for 300 ms, then reloads the order by id. The external
            // number is read from the order as stored at that moment, not from the passed
            // instance.
            Thread.Sleep(300);
            order = PluginContext.Operations.GetOrderById(order.Id);

            if (!Settings.Default.UseExternalOrdersNumbers || string.IsNullOrEmpty(order.ExternalNumber))
                return null;

            return order.ExternalNumber;
        }

        private void OnServiceChequePrinted(
            (IOrder Order, IReadOnlyCollection<IOrderCookingItem> CookingItems, IOperationService OperationService, IViewManager ViewManager) context)
        {
            try
            {
                if (_cache.Contains(context.Order.Id))
                {
                    _log.Info($"Skipping order external number change notification, order contains in cache and was handled earlier");
                    return;
                }

                var order = context.Order;
                var externalNumber = string.Empty;

                // With prefix P and order number 15, an empty external number becomes P15 and an
                // existing abc becomes P15|abc.
                externalNumber = string.IsNullOrEmpty(order.ExternalNumber)
                    ? $"{Settings.Default.OrderExternalNumberPrefix}{order.Number}"
                    : $"{Settings.Default.OrderExternalNumberPrefix}{order.Number}|{order.ExternalNumber}";

                context.OperationService.ChangeOrderExternalNumber(externalNumber, order, WebArrivalsPlugin.DefaultCredentials);
                
                // The id is cached only after the change succeeds, so if the change throws, the
                // next cheque for the order tries again.
                _cache.Add(order.Id);
                _log.Info($"Order № {order.Number} id: {order.Id} external number successfully changed to {externalNumber} and add to cache");
            }
            catch (Exception ex)
            {
                _log.Error("Got exception in OnServiceChequePrinted", ex);
            }
        }

        public void Dispose()
        {
            _subscription.Dispose();
        }
    }
}
