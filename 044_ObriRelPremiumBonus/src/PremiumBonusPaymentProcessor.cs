/*
 * Implements the front payment-system callbacks for a payment type whose money is handled by an
 * external bonus purchase. Paying only checks that the order already carries purchase external
 * data under PremiumBonusPlugin.ExternalDataPurchase, and nothing is charged here. The return and
 * emergency-cancel callbacks all go through Refund, which checks the order and passes the
 * cancellation to PremiumBonusPlugin.CancelPayment. Refund and CancelPayment both read the
 * plugin's static RefundedOrders list, so a purchase is cancelled at most once per order until
 * that list is cleared when the cafe session closes. PremiumBonusPlugin registers the instance and
 * finds its payment types through PaymentSystemKey.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.PremiumBonus
{

    internal class PremiumBonusPaymentProcessor : MarshalByRefObject, IPaymentProcessor, IDisposable
    {


        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {            
            // Only logs; the purchase is not cancelled and RefundedOrders is not touched when a
            // payment item is removed.
            PluginContext.Log.Info(string.Format("Payment item was removed from order {0}", order.Number));
        }

        /// <summary>
        /// The plugin looks up its active payment types with this key, so changing it changes which
        /// configured types are found.
        /// </summary>
        public string PaymentSystemKey => "Premium Bonus Kiosk";

        public string PaymentSystemName => "Premium Bonus Kiosk API";

        /// <summary>
        /// Silent payment is allowed only when the order exists and already holds purchase external
        /// data; a null id, an unknown order or missing data each log a warning and return false.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            if (!orderId.HasValue)
            {
                PluginContext.Log.Warn($"[{nameof(CanPaySilently)}] OrderId is null. Returned false.");
                return false;
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId.Value);

            if (order == null)
            {
                PluginContext.Log.Warn($"[{nameof(CanPaySilently)}] Order is null. Returned false.");
                return false;                 
            }

            
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, PremiumBonusPlugin.ExternalDataPurchase)))
            {
                PluginContext.Log.Warn($"[{nameof(CanPaySilently)}] Cannot find external data in order #{order.Number}({order.Id}). Returned false.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// No charge is made: the call returns normally when purchase data exists and otherwise
        /// throws PaymentActionFailedException, so the payment fails.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, PremiumBonusPlugin.ExternalDataPurchase)))
            {
                PluginContext.Log.Warn($"[{nameof(PaySilently)}] Cannot find external data in order #{order.Number}({order.Id}). Throw {nameof(PaymentActionFailedException)}.");
                throw new PaymentActionFailedException("Cannot find external data.", false);
            }
        }

        /// <summary>
        /// Same check as PaySilently; operationService and viewManager are not used, so no dialog
        /// is shown.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, PremiumBonusPlugin.ExternalDataPurchase)))
            {
                PluginContext.Log.Warn($"[{nameof(Pay)}] Cannot find external data in order #{order.Number}({order.Id}). Throw {nameof(PaymentActionFailedException)}.");
                throw new PaymentActionFailedException("Cannot find external data.", false);
            }
        }

        /// <summary>
        /// All five return and cancel entry points route to Refund with their own name as the
        /// source, so Refund never deletes payment items
        /// itself.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, nameof(ReturnPayment));
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, nameof(EmergencyCancelPaymentSilently));
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            Refund(orderId, nameof(ReturnPaymentWithoutOrder));
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, nameof(ReturnPaymentSilently));
        }

        /// <summary>
        /// Guards run in this order: missing id, unknown order, order already in RefundedOrders,
        /// then missing purchase data; each one logs under the caller's source name and returns
        /// without throwing.
        /// </summary>
        private void Refund(Guid? orderId, string source)
        {
            PluginContext.Log.Info("In Refund");
            if (!orderId.HasValue)
            {
                PluginContext.Log.Warn($"[{source}] OrderId is null");
                return;
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId.Value);

            if (order == null)
            {
                PluginContext.Log.Warn($"[{source}] Order is null");
                return;
            }

            // This is checked here as well as in CancelPayment, so repeated return or cancel
            // callbacks for one order are logged and skipped before any request is sent.
            if (PremiumBonusPlugin.RefundedOrders.Contains(order.Id))
            {
                PluginContext.Log.Warn($"[{source}] Order #{order.Number}({order.Id}) was changed earlier");
                return;
            }

            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, PremiumBonusPlugin.ExternalDataPurchase)))
            {
                PluginContext.Log.Warn($"[{source}] Cannot find external data in order #{order.Number}({order.Id}).");
                return;
            }

            // Exceptions from the cancel request are logged and swallowed, so they never leave the
            // return or cancel callback. CancelPayment records the order only after the request
            // returns, so a later callback can try again.
            try
            {
                PremiumBonusPlugin.CancelPayment(order, source);
                PluginContext.Log.Warn($"[{source}] Successfully refunded order #{order.Number}({order.Id}) payment.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Returns true for every order and payment without inspecting them.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {            
            return true;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        /// <summary>
        /// Holds no resources; the plugin disposes the registration returned by
        /// RegisterPaymentSystem.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
