/*
 * Payment processor for this payment type that never charges anything itself. Interactive data
 * collection is refused, so only silent payment is allowed. CanPaySilently, Pay and PaySilently
 * only check that the order carries non-empty external data under the plugin's key. Return,
 * emergency cancel and payment deletion all go through Refund. Refund quietly returns when the
 * order id, the order or that data is missing; otherwise it calls the order handler's
 * CancelPayment and turns a failed result into a logged, rethrown exception.
 */
using ObriRel.AlfaSBP.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;

namespace ObriRel.AlfaSBP.Processors
{
    public class PaymentProcessor : IPaymentProcessor
    {
        private readonly ILog _logger;
        private readonly IOrderHandler _orderHandler;
        public string PaymentSystemKey => "Alfa BRIRARIA";
        public string PaymentSystemName => "Alfa BRIRARIA Api";

        public PaymentProcessor(ILog logger, IOrderHandler orderHandler)
        {
            _logger = logger;
            _orderHandler = orderHandler;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Interactive collection always fails, so the front must use the silent path.
            throw new PaymentActionFailedException("This payment type support only silent payment");
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // The sum and transaction id are not used; the refund is driven by the order alone.
            Refund(orderId, nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, nameof(EmergencyCancelPaymentSilently));
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {}

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            // Only the order is passed on, not the payment item or its sum.
            Refund(order.Id, nameof(OnPaymentDeleting));
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Preliminary editing of the payment is always allowed.
            return true;
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Silent payment is offered only when all three checks pass: an order id, an existing
            // order, and non-empty external data under the plugin key.
            if (orderId == null)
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
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, AlfaSBPPlugin.ExternalDataKey)))
            {
                PluginContext.Log.Warn($"[{nameof(CanPaySilently)}] Cannot find SBP external data in order #{order.Number}({order.Id}). Returned false.");
                return false;
            }

            return true;
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // No money moves here; the payment is accepted only when the stored external data is
            // present.
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, AlfaSBPPlugin.ExternalDataKey)))
            {
                PluginContext.Log.Warn($"[{nameof(Pay)}] Cannot find SBP external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find SBP external data.");
            }
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
            IPaymentDataContext context)
        {
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, AlfaSBPPlugin.ExternalDataKey)))
            {
                PluginContext.Log.Warn($"[{nameof(Pay)}] Cannot find SBP external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find SBP external data.");
            }
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, nameof(ReturnPayment));
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
            IPaymentDataContext context)
        {
            Refund(orderId, nameof(ReturnPaymentSilently));
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager)
        {
            // Unlike Refund, which only logs a null order id and returns, this path fails
            // outright.
            if (orderId == null)
            {
                PluginContext.Log.Warn($"[{nameof(ReturnPaymentWithoutOrder)}] OrderId is null. Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot refund payment without order.");
            }

            Refund(orderId, nameof(ReturnPaymentWithoutOrder));
        }

        /// <summary>
        /// Three early returns succeed without contacting the bank, so a return on an order without
        /// SBP data completes with only a warning in the log.
        /// </summary>
        private void Refund(Guid? orderId, string source)
        {
            if (orderId == null)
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
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, AlfaSBPPlugin.ExternalDataKey)))
            {
                PluginContext.Log.Warn($"[{source}] Cannot find SBP external data in order #{order.Number}({order.Id}).");
                return;
            }
            try
            {
                var refundResult = _orderHandler.CancelPayment(order, source);

                // A failed refund is turned into an exception so that the catch below logs it and
                // the caller sees the failure.
                if (refundResult == null || refundResult.Result != ApiClient.Enums.QrRefundResultType.Success)
                {
                    throw new Exception("Return failed");
                }

                PluginContext.Log.Info($"[{source}] Successfully refunded order #{order.Number}({order.Id}) payment.");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                // Rethrows the original exception and keeps its stack trace.
                throw;
            }
        }
    }
}
