/*
 * Registers the SBP payment system with the POS as an IPaymentProcessor. The pay paths charge
 * nothing themselves. CanPaySilently, PaySilently and Pay only confirm that the order has a stored
 * CustomDataOrder with a non-empty QrInfo, refusing or throwing PaymentActionFailedException
 * otherwise. All five return and emergency-cancel entry points pass their own name to Refund as
 * the log source, so each applies the same checks. Each also skips orders listed in
 * PaymentHandler.RefundedOrders. The editing and data-collection hooks do nothing.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System.Linq;
using ObriRel.NewPaySBP.Properties;
using ObriRel.NewPaySBP.CustomData;
using ObriRel.NewPaySBP.Handlers;
using Newtonsoft.Json;
using ObriRel.NewPaySBP.DTOs;

namespace ObriRel.NewPaySBP
{
    /// <summary>
    /// UsedImplicitly tells JetBrains usage analysis that the class is created without direct
    /// references. MarshalByRefObject lets the host call it by reference across application domain
    /// boundaries.
    /// </summary>
    [UsedImplicitly]
    internal class NewPayPaymentProcessor : MarshalByRefObject, IPaymentProcessor, IDisposable
    {
        public string PaymentSystemKey => "SPB NewPay";

        public string PaymentSystemName => "SPB NewPay API";

        /// <summary>
        /// Silent payment is allowed only when an order id is given, the order exists and its QR
        /// data is stored. The sum and payment type are not checked.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            if (orderId == null)
            {
                PluginContext.Log.Warn("[CanPaySilently] OrderId is null. Returned false.");
                return false;
            }

            var order = PluginContext.Operations.TryGetOrderById(orderId.Value);

            if (order == null)
            {
                PluginContext.Log.Warn("[CanPaySilently] Order is null. Returned false.");
                return false;
            }

            if (!CustomDataDb.TryGet(orderId.Value, out CustomDataOrder orderData) || string.IsNullOrEmpty(orderData.QrInfo))
            {
                PluginContext.Log.Warn($"[CanPaySilently] Cannot find SBP external data in order #{order.Number}({order.Id}). Returned false.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The call succeeds without doing anything once QR data exists. The SBP amount itself is
        /// added to the order by ExternalOperations through AddExternalPaymentItem.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            if (!CustomDataDb.TryGet(order.Id, out CustomDataOrder orderData) || string.IsNullOrEmpty(orderData.QrInfo))
            {
                PluginContext.Log.Warn($"[PaySilently] Cannot find SBP external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find SBP external data.");
            }
        }

        /// <summary>
        /// Applies the same check as PaySilently on the interactive path; the view manager and
        /// operation service are not used.
        /// </summary>
        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            if (!CustomDataDb.TryGet(order.Id, out CustomDataOrder orderData) || string.IsNullOrEmpty(orderData.QrInfo))
            {
                PluginContext.Log.Warn($"[Pay] Cannot find SBP external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find SBP external data.");
            }
        }

        /// <summary>
        /// The sum and transaction id are not passed on; Refund works from the order id alone.
        /// </summary>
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
        /// A null orderId here makes Refund log a warning and return without refunding.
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
        /// A missing id, order or QR data, or an order already refunded,
        /// is only logged and the method returns. API errors are logged and raised as
        /// PaymentActionFailedException, so the POS does not treat the return as done.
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

            if (!CustomDataDb.TryGet(orderId.Value, out CustomDataOrder orderData) || string.IsNullOrEmpty(orderData.QrInfo))
            {
                PluginContext.Log.Warn($"[{source}] Cannot find SBP external data in order #{order.Number}({order.Id}).");
                return;
            }

            // Checked after the data lookup, so an order already in this set gets a warning
            // instead of a second refund.
            if (PaymentHandler.RefundedOrders.Contains(order.Id))
            {
                PluginContext.Log.Warn($"[{source}] Order #{order.Number}({order.Id}) was returned earlier");
                return;
            }

            // Declared outside the try so the finally block can dispose it when construction or
            // the refund throws.
            ApiClient newPayApiClient = null;
            try
            {
                newPayApiClient = new ApiClient(Settings.Default.BaseUrl);
                PaymentHandler.ReturnPayment(order, source, newPayApiClient);
                PluginContext.Log.Info($"[{source}] Successfully refunded order #{order.Number}({order.Id}) payment.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                // The full exception is logged first, then rethrown wrapped with the message
                // prefixed by "Refund failed: " so the POS reports the failure.
                throw new PaymentActionFailedException("Refund failed: " + ex.Message);
            }
            finally
            {
                newPayApiClient?.Dispose();
            }
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Returning true lets preliminary payment editing go ahead without any check.
            return true;
        }

        /// <summary>
        /// Nothing is collected here before payment.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }

        /// <summary>
        /// The class holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
