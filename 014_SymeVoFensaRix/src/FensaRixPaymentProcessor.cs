/*
 * Implements a Resto Front API payment processor whose payment actions succeed only for orders
 * holding a non-empty value under the FENSARIX_PYRCHASE_RALSAZA external-data key. Pay and
 * PaySilently do no charging of their own: they throw PaymentActionFailedException when that value
 * is missing, and CanPaySilently answers the same question as a boolean. Each return and
 * emergency-cancel entry point passes the order id to Refund. Refund looks up the order, skips it
 * if its id is listed in FensaRixPlugin.RefundedOrders or it lacks the external data, and
 * otherwise calls FensaRixPlugin.CancelPayment. The instance itself keeps no state.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Common;
using System;

namespace SymeVo.FensaRix
{
    /// <summary>
    /// Accepts the payment only when the order carries "FENSARIX_PYRCHASE_RALSAZA" external data,
    /// and sends a cancellation for it on any return or emergency cancel path.
    /// </summary>
    class FensaRixPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        public string PaymentSystemKey => "FensaRix FenvoDex";

        public string PaymentSystemName => "FensaRix FenvoDex API";

        /// <summary>
        /// Only logs the removal; nothing is cancelled here, so removing a payment item does not
        /// reach Refund.
        /// </summary>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            PluginContext.Log.Info($"Payment item was removed from order {order.Number}");
        }

        /// <summary>
        /// Returns false, with a warning, for a missing id, an id that resolves to no order, or an
        /// order whose external value is null or empty; otherwise it returns true. The sum and the
        /// payment type are not checked.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            if (!orderId.HasValue)
            {
                PluginContext.Log.Warn("[CanPaySilently] OrderId is null. Returned false.");
                return false;
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId.Value);
            if (order == null)
            {
                PluginContext.Log.Warn($"[CanPaySilently] Order is null. Returned false.");
                return false;
            }

            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "FENSARIX_PYRCHASE_RALSAZA")))
            {
                PluginContext.Log.Warn($"[CanPaySilently] Cannot find external data in order #{order.Number}({order.Id}). Returned false.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Completes without any action when the external value is present; its only effect is the
        /// exception below when the value is absent.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "FENSARIX_PYRCHASE_RALSAZA")))
            {
                PluginContext.Log.Warn($"[PaySilently] Cannot find external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find external data.", false);
            }
        }

        /// <summary>
        /// Behaves like PaySilently: a present external value lets the payment stand with no
        /// further work, and a missing one aborts it with PaymentActionFailedException.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "FENSARIX_PYRCHASE_RALSAZA")))
            {
                PluginContext.Log.Warn($"[Pay] Cannot find external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find external data.", false);
            }
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, "ReturnPayment");
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, "EmergencyCancelPayment");
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, "EmergencyCancelPaymentSilently");
        }

        /// <summary>
        /// This path gets no transaction id or data context; like the other return paths, it only
        /// forwards the order id, which may be null.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            Refund(orderId, "ReturnPaymentWithoutOrder");
        }

        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, "ReturnPaymentSilently");
        }

        /// <summary>
        /// Shared by all five return and cancel entry points; source is the caller's name, used as
        /// a log prefix and passed on to CancelPayment. Each early exit only logs a warning and
        /// returns, so a missing id, an unknown order, an already listed order or an order without
        /// external data ends the operation quietly.
        /// </summary>
        private void Refund(Guid? orderId, string source)
        {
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

            // An order whose id is already in FensaRixPlugin.RefundedOrders is skipped before the
            // external-data test is made.
            if (FensaRixPlugin.RefundedOrders.Contains(order.Id))
            {
                PluginContext.Log.Warn($"[{source}] Order #{order.Number}({order.Id}) was changed earlier");
                return;
            }

            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "FENSARIX_PYRCHASE_RALSAZA")))
            {
                PluginContext.Log.Warn($"[{source}] Cannot find external data in order #{order.Number}({order.Id}).");
                return;
            }

            // Any exception from CancelPayment is logged in full and not rethrown, so this method
            // always returns normally; the success line is written only when CancelPayment
            // returns.
            try
            {
                FensaRixPlugin.CancelPayment(order, source);
                PluginContext.Log.Warn($"[{source}] Successfully refunded order #{order.Number}({order.Id}) payment.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Always allows the payment to be edited.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return true;
        }

        /// <summary>
        /// CollectData, OnPaymentAdded and Dispose have empty bodies, so no data is gathered before
        /// Pay runs.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            
        }

        public void Dispose()
        {
            
        }
    }
}
