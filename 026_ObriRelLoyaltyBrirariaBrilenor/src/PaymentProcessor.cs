/*
 * Serves the bonus payment type, with silent payment as the only working path. CanPaySilently
 * accepts any order id the front can still find, and PaySilently lets the payment stand only when
 * the order already carries the external data recorded for the booked purchase. Every interactive
 * entry point throws PaymentActionFailedException, while the return, payment-added and silent
 * emergency-cancel callbacks do nothing.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.Loyalty.Briraria.Brilenor
{
    /// <summary>
    /// The payment system of the bonus payment type. The points are written off when the kiosk holds
    /// the payment (cashdesk/purchase/add); paying the order only checks that this purchase was booked.
    /// Only silent payment is supported.
    /// </summary>
    public class PaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// One message shared by every non-silent entry point that refuses to run.
        /// </summary>
        private const string OnlySilentPaymentMessage = "This payment type support only silent payment";

        /// <summary>
        /// Tseh85LoyaltyPlugin looks up its active payment types by this key, so changing the key
        /// changes which payment types the plugin finds.
        /// </summary>
        public string PaymentSystemKey => "Tseh85 Briraria";

        public string PaymentSystemName => "Tseh85 Briraria Api";

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // A missing order id, or an id the front no longer resolves, makes silent payment
            // unavailable.
            return orderId.HasValue && PluginContext.Operations.TryGetOrderById(orderId.Value) != null;
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            // The key must match the one the purchase was stored under. A missing or empty value
            // throws, which fails the payment instead of accepting bonuses that no booked purchase
            // backs.
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "SuccessfulTransactionExternalData")))
            {
                throw new PaymentActionFailedException($"Order №{order.Number} not contains loyalty purchase external data!", false);
            }
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new PaymentActionFailedException(OnlySilentPaymentMessage, false);
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new PaymentActionFailedException(OnlySilentPaymentMessage, false);
        }

        /// <summary>
        /// Nothing is refunded here; this callback leaves the loyalty service untouched.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Silent emergency cancel is accepted without any action, unlike the interactive variant
        /// below, which throws.
        /// </summary>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            throw new PaymentActionFailedException(OnlySilentPaymentMessage, false);
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new PaymentActionFailedException(OnlySilentPaymentMessage, false);
        }
    }
}
