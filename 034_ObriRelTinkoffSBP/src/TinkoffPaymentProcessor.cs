/*
 * Plugs the SBP payment type into the front's payment pipeline. Taking a payment does no bank work
 * here. Pay and PaySilently only check that the order carries TINKOFF_SBP external data, and
 * CanPaySilently reports the same check as a bool, so the money must already be settled through
 * the kiosk operations. Every return and emergency-cancel entry point funnels into Refund, which
 * skips orders it cannot match or has already refunded and otherwise calls
 * PaymentHandler.CancelPayment. The remaining interface members are empty or return fixed values.
 */
using System;
using System.Linq;
using ObriRel.TinkoffSBP.Handlers;
using ObriRel.TinkoffSBP.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.TinkoffSBP
{
    /// <summary>
    /// MarshalByRefObject lets the front call this instance by reference across an
    /// application-domain boundary instead of copying it.
    /// </summary>
    internal class TinkoffPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// Fixed identifiers the front uses to list and label this payment system. Changing them
        /// changes how the registered system is known.
        /// </summary>
        [CanBeNull]
        public string PaymentSystemKey => "SPB Tinkoff";

        [CanBeNull]
        public string PaymentSystemName => "SPB Tinkoff API";

        /// <summary>
        /// Returns true only when the order id is present, the order exists and it holds non-empty
        /// TINKOFF_SBP data. The sum and payment type are not checked, and each false result is
        /// logged with its cause.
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

            var paymentExternalData =
                PluginContext.Operations.TryGetOrderExternalDataByKey(order, TinkoffSBPPlugin.ExternalDataOrder);
            if (string.IsNullOrEmpty(paymentExternalData))
            {
                PluginContext.Log.Warn($"[{nameof(CanPaySilently)}] Cannot find SBP external data in order #{order.Number}({order.Id}). Returned false.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Makes no bank call. It only throws PaymentActionFailedException when the order lacks SBP
        /// external data, which stops the front from taking the payment, and returns quietly
        /// otherwise.
        /// </summary>
        public void PaySilently(decimal sum,
                                IOrder order,
                                IPaymentItem paymentItem,
                                Guid transactionId,
                                IPointOfSale pointOfSale,
                                IUser cashier,
                                IReceiptPrinter printer,
                                IPaymentDataContext context)
        {
            var extensionData =
                PluginContext.Operations.TryGetOrderExternalDataByKey(order, TinkoffSBPPlugin.ExternalDataOrder);
            if (string.IsNullOrEmpty(extensionData))
            {
                PluginContext.Log.Warn($"[{nameof(PaySilently)}] Cannot find SBP external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find SBP external data.");
            }
        }

        /// <summary>
        /// Behaves like PaySilently: no dialog is shown and no bank call is made, only the
        /// external-data check that can throw.
        /// </summary>
        public void Pay(decimal sum,
                        IOrder order,
                        IPaymentItem paymentItem,
                        Guid transactionId,
                        IPointOfSale pointOfSale,
                        IUser cashier,
                        IOperationService operationService,
                        IReceiptPrinter printer,
                        IViewManager viewManager,
                        IPaymentDataContext context)
        {
            var extensionData =
                PluginContext.Operations.TryGetOrderExternalDataByKey(order, TinkoffSBPPlugin.ExternalDataOrder);
            if (string.IsNullOrEmpty(extensionData))
            {
                PluginContext.Log.Warn($"[{nameof(Pay)}] Cannot find SBP external data in order #{order.Number}({order.Id}). Throw PaymentActionFailedException.");
                throw new PaymentActionFailedException("Cannot find SBP external data.");
            }
        }

        public void OnPaymentDeleting(IOrder order,
                                      IPaymentItem paymentItem,
                                      IUser cashier,
                                      IOperationService operationService,
                                      IReceiptPrinter printer,
                                      IViewManager viewManager,
                                      IPaymentDataContext context)
        {
        }

        /// <summary>
        /// This and the next four entry points differ only in the label passed to Refund. Their
        /// sum, payment type, transaction and UI arguments are not passed on, so the refund is
        /// driven by the order alone.
        /// </summary>
        public void ReturnPaymentSilently(decimal sum,
                                          Guid? orderId,
                                          Guid paymentTypeId,
                                          Guid transactionId,
                                          IPointOfSale pointOfSale,
                                          IUser cashier,
                                          IReceiptPrinter printer,
                                          IPaymentDataContext context)
        {
            Refund(orderId, nameof(ReturnPaymentSilently));
        }

        public void ReturnPayment(decimal sum,
                                  Guid? orderId,
                                  Guid paymentTypeId,
                                  Guid transactionId,
                                  IPointOfSale pointOfSale,
                                  IUser cashier,
                                  IReceiptPrinter printer,
                                  IViewManager viewManager,
                                  IPaymentDataContext context)
        {
            Refund(orderId, nameof(ReturnPayment));
        }

        public void EmergencyCancelPayment(decimal sum,
                                           Guid? orderId,
                                           Guid paymentTypeId,
                                           Guid transactionId,
                                           IPointOfSale pointOfSale,
                                           IUser cashier,
                                           IReceiptPrinter printer,
                                           IViewManager viewManager,
                                           IPaymentDataContext context)
        {
            Refund(orderId, nameof(EmergencyCancelPayment));
        }

        public void EmergencyCancelPaymentSilently(decimal sum,
                                                   Guid? orderId,
                                                   Guid paymentTypeId,
                                                   Guid transactionId,
                                                   IPointOfSale pointOfSale,
                                                   IUser cashier,
                                                   IReceiptPrinter printer,
                                                   IPaymentDataContext context)
        {
            Refund(orderId, nameof(EmergencyCancelPaymentSilently));
        }

        /// <summary>
        /// Even without an order flow this still needs an order id. When it is null, Refund only
        /// logs a warning and returns.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum,
                                              Guid? orderId,
                                              Guid paymentTypeId,
                                              IPointOfSale pointOfSale,
                                              IUser cashier,
                                              IReceiptPrinter printer,
                                              IViewManager viewManager)
        {
            Refund(orderId, nameof(ReturnPaymentWithoutOrder));
        }

        /// <summary>
        /// The first four guards only log and return, so the front goes on with the return without
        /// any bank refund. These are a null id, an unknown order, missing SBP data and an order
        /// already listed in RefundedOrders. Missing settings or a failing bank call instead throw
        /// PaymentActionFailedException, which the front treats as a failed return. The source
        /// label tags every log line with the calling entry point.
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

            var orderData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, TinkoffSBPPlugin.ExternalDataOrder);
            if (string.IsNullOrEmpty(orderData))
            {
                PluginContext.Log.Warn($"[{source}] Cannot find SBP external data in order #{order.Number}({order.Id}).");
                return;
            }

            // Once an order id is in PaymentHandler.RefundedOrders, later calls for it do nothing.
            // The set is cleared when the cafe session closes.
            if (PaymentHandler.RefundedOrders.Contains(order.Id))
            {
                PluginContext.Log.Warn($"[{source}] Order #{order.Number}({order.Id}) was returned earlier");
                return;
            }

            // These checks come after the cheap guards, so an order that would be skipped never
            // fails on settings.
            if (!PluginSettingsHelper.TryGetPayment(out var paymentType))
            {
                throw new PaymentActionFailedException("Не удалось получить тип оплаты для совершения возврата. Проверьте настройки типа оплаты.");
            }

            if (!PluginSettingsHelper.TryGetCredentials(out var credentials))
            {
                throw new PaymentActionFailedException("Не удалось получить права для совершения возврата. Проверьте пин-код в конфигурационном файле плагина.");
            }

            // Bank errors are logged and rethrown as PaymentActionFailedException, so the front does
            // not complete the return if the refund failed.
            try
            {
                PaymentHandler.CancelPayment(order, paymentType, credentials, source);
                PluginContext.Log.Info($"[{source}] Successfully refunded order #{order.Number}({order.Id}) payment.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new PaymentActionFailedException("Не удалось выполнить возврат оплаты через банк. " + ex.Message);
            }
        }

        /// <summary>
        /// Always allows the preliminary payment to be edited.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order,
                                                IPaymentItem paymentItem,
                                                IUser cashier,
                                                IOperationService operationService,
                                                IReceiptPrinter printer,
                                                IViewManager viewManager,
                                                IPaymentDataContext context)
        {
            return true;
        }

        /// <summary>
        /// Collects nothing, because the SBP flow needs no input at the front.
        /// </summary>
        public void CollectData(Guid orderId,
                                Guid paymentTypeId,
                                IUser cashier,
                                IReceiptPrinter printer,
                                IViewManager viewManager,
                                IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order,
                                   IPaymentItem paymentItem,
                                   IUser cashier,
                                   IOperationService operationService,
                                   IReceiptPrinter printer,
                                   IViewManager viewManager,
                                   IPaymentDataContext context)
        {
        }

        /// <summary>
        /// The processor holds no resources of its own. Its registration is disposed by the plugin.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
