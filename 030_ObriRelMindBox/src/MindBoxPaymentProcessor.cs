/*
 * Payment processor registered under the key "MindBox" that accepts payment only for orders
 * carrying non-empty "MindBoxCustomerInfo" external data. CanPaySilently answers false without
 * that data, and Pay and PaySilently throw PaymentActionFailedException; beyond that check the two
 * methods do nothing. EmergencyCancelPayment, EmergencyCancelPaymentSilently, ReturnPayment and
 * ReturnPaymentWithoutOrder pass the order id and a source label to Refund. Refund looks the order
 * up and hands it to OrderHandler.CancelPayment. The processor keeps no state of its own and reads
 * everything it needs from the order through PluginContext.Operations.
 */
using System;
using ObriRel.MindBox.Handlers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.MindBox
{
    public class MindBoxPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// Fixed key returned for this payment system; PaymentSystemName below is its fixed name.
        /// </summary>
        public string PaymentSystemKey => "MindBox";

        public string PaymentSystemName => "MindBox API";

        /// <summary>
        /// Checks, in order, that an order id was given, that the order can be found and that it
        /// has customer info external data; each failure logs a warning and returns false. The sum,
        /// paymentTypeId and context are not consulted.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId,
            IPaymentDataContext context)
        {
            if (!orderId.HasValue)
            {
                PluginContext.Log.Warn("[CanPaySilently] OrderId is null. Returned false.");
                return false;
            }
            var orderInfo = PluginContext.Operations.TryGetOrderById(orderId.Value);

            if (orderInfo == null)
            {
                PluginContext.Log.Warn($"[CanPaySilently] Order is null. Returned false.");
                return false;
            }

            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(orderInfo, "MindBoxCustomerInfo")))
            {
                PluginContext.Log.Warn($"[CanPaySilently] Cannot find external data in order #{orderInfo.Number}({orderInfo.Id}). Returned false.");
                return false;
            }
            return true;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            PluginContext.Log.Info($"Payment item was removed from order {order.Number}");
        }

        /// <summary>
        /// Returns true with no check of the order or the payment item.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, 
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return true;
        }

        /// <summary>
        /// Only verifies the order's customer info external data; the sum and payment item are not
        /// used, and missing data throws PaymentActionFailedException.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxCustomerInfo")))
            {
                PluginContext.Log.Warn($"[Pay] Cannot find external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find external data.", false);
            }
        }

        /// <summary>
        /// Same check as Pay, on the path that has no view manager.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "MindBoxCustomerInfo")))
            {
                PluginContext.Log.Warn($"[PaySilently] Cannot find external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find external data.", false);
            }
        }

        /// <summary>
        /// The sum and transactionId are not passed on; only the order id and a label naming this
        /// entry point reach Refund.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId,
            Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, "EmergencyCancelPayment");
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, "EmergencyCancelPaymentSilently");
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            Refund(orderId, "ReturnPayment");
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId,
            Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId,
            IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            Refund(orderId, "ReturnPaymentWithoutOrder");
        }

        /// <summary>
        /// Failures never reach the caller. A missing id or order logs a warning and returns, and
        /// any exception, including one from OrderHandler.CancelPayment, is logged as an error and
        /// swallowed, so the calling method returns normally.
        /// </summary>
        private void Refund(Guid? orderId, string source)
        {
            try
            {
                // Logged before validation, so every entry point leaves a trace even when the id
                // is missing.
                PluginContext.Log.Info($"Refund: {source}");
                if (!orderId.HasValue)
                {
                    PluginContext.Log.Warn($"[{source}] OrderId is null");
                    return;
                }
                var orderInfo = PluginContext.Operations.TryGetOrderById(orderId.Value);

                if (orderInfo == null)
                {
                    PluginContext.Log.Warn($"[{source}] Order is null");
                    return;
                }

                // The source label is passed through, so the handler receives which entry point
                // triggered the cancellation.
                OrderHandler.CancelPayment(orderInfo, source);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }
    }
}
