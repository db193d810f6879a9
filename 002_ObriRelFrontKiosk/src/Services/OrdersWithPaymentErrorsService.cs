/*
 * Lets the operator pay an order whose earlier payment failed, choosing it from the order ids kept
 * in the payment-error cache. Each cached id is looked up through the plugin API. Ids whose order
 * is missing or already closed are dropped from the cache, and the rest are listed in a chooser
 * popup from the view manager, the first item of the tuple. The chosen order is paid with the
 * current credentials, a success popup is shown, and only then is its id removed from the cache. A
 * payment failure shows an error popup; any other error is only logged.
 */
using ObriRel.Front.Kiosk.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using ObriRel.Front.Kiosk.Extensions;

namespace ObriRel.Front.Kiosk.Services
{
    internal class OrdersWithPaymentErrorsService : IOrdersWithPaymentErrors
    {
        private readonly ILog _logger;
        private readonly IPaymentErrorOrderCache _paymentErrorOrderCache;

        public OrdersWithPaymentErrorsService(ILog logger, IPaymentErrorOrderCache paymentErrorOrderCache)
        {
            _logger = logger;
            _paymentErrorOrderCache = paymentErrorOrderCache;
        }

        public void HandlePaymentErrorOrders((Resto.Front.Api.UI.IViewManager, IReceiptPrinter) tuple, bool isFromCafeSessionClosing)
        {
            // Declared outside the try so both catch blocks can name the order being paid; it is
            // still null when the failure comes before a choice, hence the ?. in their messages.
            Resto.Front.Api.Data.Orders.IOrder chosenOrder = null;
            try
            {
                var orders = new List<Resto.Front.Api.Data.Orders.IOrder>();
                var orderIds = _paymentErrorOrderCache.GetAll();

                foreach (var orderId in orderIds)
                {
                    var order = PluginContext.Operations.TryGetOrderById(orderId);
                    if (order != null)
                    {
                        // An order at Closed, or at any status ordered after it, needs no more
                        // payment, so its id leaves the cache and is not offered.
                        if (order.Status >= Resto.Front.Api.Data.Orders.OrderStatus.Closed)
                        {
                            _logger.Warn($"Order {orderId} has incorrect status {Enum.GetName(typeof(Resto.Front.Api.Data.Orders.OrderStatus), order.Status)},  it will remove payment error order cache");
                            _paymentErrorOrderCache.Remove(orderId);
                            continue;
                        }
                        orders.Add(order);
                    }
                    else
                    {
                        // An id the API cannot resolve is dropped as well, so every call trims
                        // stale entries even when nothing ends up being paid.
                        _logger.Warn($"Order {orderId} not found, it will remove payment error order cache");
                        _paymentErrorOrderCache.Remove(orderId);
                    }
                 }

                if (orders.Count == 0)
                {
                    _logger.Warn("No one orders with payment error found!");
                    // During cafe session closing an empty list is only logged, so no popup
                    // interrupts the closing.
                    if(!isFromCafeSessionClosing)
                        tuple.Item1.ShowErrorPopup(Properties.Resources.NoOneOrdersWithPaymentErrorFound, null);
                    return;
                }

                int chosenOrderIndex = tuple.Item1.ShowChooserPopup(Properties.Resources.SelectOrder, orders.Select(o => $"{Properties.Resources.Order} : {o.Number}").ToList(), -1, Resto.Front.Api.UI.ButtonWidth.Medium);
                
                // A negative index means the chooser was dismissed: nothing is paid and the cache
                // is left as it is.
                if (chosenOrderIndex < 0)
                {
                    return;
                }
                chosenOrder = orders[chosenOrderIndex];
                _logger.Info($"Chosen order id: {chosenOrder.Id} number: {chosenOrder.Number}");
                PluginContext.Operations.PayOrder(chosenOrder, true, PluginContext.Operations.GetCredentials());
                tuple.Item1.ShowOkPopup("FenvoDexPlugin", string.Format(Properties.Resources.OrderWithPaymentErrorSuccessfullyPaid, chosenOrder.Number), null);
                // Removal comes after PayOrder and the success popup, so a payment that throws
                // leaves the id cached for a later attempt.
                _paymentErrorOrderCache.Remove(chosenOrder.Id);
            }
            catch (PaymentActionFailedException ex)
            {
                _logger.Error($"Got payment error reason: {Enum.GetName(typeof(PaymentActionFailedExceptionReason), ex.Reason)} message: {ex.Details} while trying to pay order id: {chosenOrder?.Id} number: {chosenOrder?.Number}");
                tuple.Item1.ShowErrorPopup(string.Format(Properties.Resources.OrderWithPaymentErrorPaymentError, chosenOrder?.Number), null);
            }
            catch (Exception ex)
            {
                // Errors other than a failed payment are logged only; the operator sees no popup
                // for them.
                _logger.Error("Got error in HandlePaymentErrorOrders", ex);
            }
        }
    }
}
