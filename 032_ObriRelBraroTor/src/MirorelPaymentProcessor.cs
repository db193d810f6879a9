/*
 * Implements the POS payment-processor contract for the SBP payment type. The payment entry points
 * only confirm that the order carries BRAROTOR external data, and throw
 * PaymentActionFailedException when it is missing. Every return and emergency-cancel entry point,
 * as well as payment deletion, goes through one Refund helper. That helper resolves the order,
 * requires the same data, skips orders already in PaymentHandler.RefundedOrders, and calls
 * PaymentHandler.CancelPayment, turning a false result into an exception that is logged and
 * rethrown. The editing, data-collection, payment-added and dispose hooks do nothing beyond
 * allowing edits.
 */
using System;
using System.Collections.Concurrent;
using ObriRel.BraroTor.Handlers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.BraroTor
{
    /// <summary>
    /// Payment processor registered with the POS under PaymentSystemKey; every pay and refund path
    /// keys off the "BRAROTOR" external data stored on the order.
    /// </summary>
    public class MirorelPaymentProcessor : IPaymentProcessor
    {
        /// <summary>
        /// The plugin passes this key to GetActivePaymentTypes at startup, so it must match the
        /// payment types configured for this system.
        /// </summary>
        public string PaymentSystemKey => "SPB Mirorel";

        public string PaymentSystemName => "SPB Mirorel API";

        /// <summary>
        /// Метод, в котором сообщается, можно ли начать оплату тихо, без взаимодействия с пользователем.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            // Silent payment is refused, not thrown, when a lookup fails: a null id, an unknown
            // order or missing BRAROTOR data each log a warning and return false.
            if (orderId == null)
            {
                PluginContext.Log.Warn($"[CanPaySilently] OrderId is null. Returned false.");
                return false;
            }

            var order = PluginContext.Operations.TryGetOrderById((Guid)orderId);
            if (order == null)
            {
                PluginContext.Log.Warn($"[CanPaySilently] Order is null. Returned false.");
                return false;
            }

            // The "BRAROTOR" entry holds the serialized QR response; without it no QR was requested
            // for this order, so silent payment cannot proceed.
            var sbpData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BRAROTOR");
            if (string.IsNullOrEmpty(sbpData))
            {
                PluginContext.Log.Warn($"[CanPaySilently] Cannot find SBP external data in order #{order.Number}({order.Id}). Returned false.");
                return false;
            }
            
            return true;
        }
        
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, 
            IPaymentDataContext context)
        {
            // Returning without an exception lets the payment proceed. The only condition checked
            // is that BRAROTOR data is present, and no API call is made here.
            var sbpData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BRAROTOR");
            if (string.IsNullOrEmpty(sbpData))
            {
                PluginContext.Log.Warn($"[Pay] Cannot find SBP external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find SBP external data.", false);
            }
        }
        
        /// <summary>
        /// Метод проведения тихой оплаты.
        /// Будет вызван только если CanPaySilently вернул true.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, 
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            // Same check as Pay; a missing entry throws PaymentActionFailedException to the
            // caller.
            var sbpData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BRAROTOR");
            if (string.IsNullOrEmpty(sbpData))
            {
                PluginContext.Log.Warn($"[PaySilently] Cannot find SBP external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find SBP external data.", false);
            }
            
        }

        /// <summary>
        /// Метод возврата платежа.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, "ReturnPayment");
        }

        /// <summary>
        /// Метод тихого возврата платежа.
        /// </summary>
        public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, "ReturnPaymentSilently");
        }

        /// <summary>
        /// Метод возврата без заказа
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
            // Unlike the other return paths, a null order id here throws instead of letting Refund
            // log a warning and return.
            if (orderId == null)
            {
                PluginContext.Log.Warn($"[ReturnPaymentWithoutOrder] OrderId is null. Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot refund payment without order.", false);
            }

            Refund(orderId, "ReturnPaymentWithoutOrder");
        }

        /// <summary>
        /// Отмена проведенной вслепую операции оплаты системы оплаты
        /// во время закрытия заказа.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            Refund(orderId, "EmergencyCancelPayment");
        }

        /// <summary>
        /// Отмена проведенной в тихомолкруг(без взаимодействия с пользователем)
        /// операции оплаты системы оплаты во время закрытия заказа.
        /// </summary>
        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            Refund(orderId, "EmergencyCancelPaymentSilently");
        }

        /// <summary>
        /// Обработка события удаления платежа плагином системы безналичной оплаты
        /// </summary>
        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Deleting a payment goes through the same Refund checks, so an order without BRAROTOR
            // data, or one already refunded, only produces a warning.
            Refund(order.Id, "OnPaymentDeleting");
        }
        
        /// <summary>
        /// The early exits log a warning and return normally, so a missing id, an unknown order,
        /// missing data or an already refunded order raise nothing to the caller. Only a
        /// cancellation that fails or throws reaches the caller as an exception.
        /// </summary>
        private void Refund(Guid? orderId, string source)
        {
            if (orderId == null)
            {
                PluginContext.Log.Warn($"[{source}] OrderId is null");
                return;
            }

            var order = PluginContext.Operations.TryGetOrderById((Guid)orderId);
            if (order == null)
            {
                PluginContext.Log.Warn($"[{source}] Order is null");
                return;
            }
            
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BRAROTOR")))
            {
                PluginContext.Log.Warn($"[{source}] Cannot find SBP external data in order #{order.Number}({order.Id}).");
                return;
            }

            // The same order can reach Refund through several entry points (deletion, return,
            // emergency cancel), and ids already present in RefundedOrders are not cancelled
            // again.
            if (PaymentHandler.RefundedOrders.Contains(order.Id))
            {
                PluginContext.Log.Warn($"[{source}] Order #{order.Number}({order.Id}) was returned earlier");
                return;
            }

            try
            {
                // CancelPayment reports failure by returning false. That result is turned into an
                // exception so both kinds of failure share the log-and-rethrow path below.
                var result = PaymentHandler.CancelPayment(order);

                if (!result)
                    throw new Exception("Return failed");
                
                PluginContext.Log.Info($"[{source}] Successfully refunded order #{order.Number}({order.Id}) payment.");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                // A bare throw keeps the original stack trace and passes the failure to whichever
                // POS entry point called Refund.
                throw;
            }
        }

        /// <summary>
        /// Предварительное разрешение на редактирование платежа
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            // Returning true lets any edit of this payment proceed without a check.
            return true;
        }

        /// <summary>
        /// Метод для метода сбора первичных данных 
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {

        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {

        }

        public void Dispose()
        {

        }
    }
}
