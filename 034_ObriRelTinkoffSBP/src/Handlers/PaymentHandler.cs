/*
 * Follows a QR bank payment behind an order. CheckState polls the payment client until the bank
 * settles it. TryAddExternalPayment books a sum on a freshly read copy of the order. CancelPayment
 * closes or refunds the payment when the order is withdrawn. The payment id comes from the
 * QrResponse JSON stored on the order under TinkoffSBPPlugin.ExternalDataOrder, and decimal order
 * sums become kopecks by multiplying by 100. RefundedOrders is static state shared by every caller
 * in the process, and it keeps CancelPayment from refunding one order twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Get.Component.ExternalOperations.Exeptions;
using Newtonsoft.Json;
using ObriRel.TinkoffSBP.DTOs;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using static ObriRel.TinkoffSBP.Core.JsonConfig;

namespace ObriRel.TinkoffSBP.Handlers
{
    internal static class PaymentHandler
    {
        /// <summary>Orders refunded in this cafe session (cleared when it closes).</summary>
        public static List<Guid> RefundedOrders = new List<Guid>();

        /// <summary>The sum still unpaid.</summary>
        internal static decimal GetOrderResultSum(IOrder order) => order.ResultSum - order.Payments.Sum(x => x.Sum);

        /// <summary>
        /// Polls the payment every 10 seconds until the bank confirms it, and returns the paid sum in
        /// kopecks; throws when the bank ends it otherwise or the QR's time runs out.
        /// </summary>
        internal static int CheckState(string paymentId)
        {
            // The deadline is fixed once, before polling starts, at QrExpiryTime minutes from now;
            // with 5 and a start at t, the first pending answer after t+5 min throws.
            var until = DateTime.Now.AddMinutes(PluginConfigService.Get().QrExpiryTime);
            while (true)
            {
                var state = TinkoffSBPPlugin.TinkoffApiClient.GetState(paymentId);
                switch (state.Status)
                {
                    case "CONFIRMED":
                        // Returns the amount the bank reports, not the sum that was asked for.
                        return (int)state.Amount;
                    case "NEW":
                    case "FORM_SHOWED":
                    case "AUTHORIZING":
                    case "AUTHORIZED":
                    case "CONFIRMING":
                        // Only pending statuses check the deadline, so a payment seen as CONFIRMED
                        // on a late poll still returns; the real wait can run past the deadline by
                        // one sleep plus one request.
                        if (DateTime.Now > until)
                            throw new ExternalOperationException((short)ExternalOperationErrorCode.PaymentError, $"Payment {paymentId} was not paid in time.");
                        Thread.Sleep(10000);
                        break;
                    default:
                        // Every other status, refunds and rejections included, stops the polling
                        // with PaymentError and puts the status in the message.
                        throw new ExternalOperationException((short)ExternalOperationErrorCode.PaymentError, $"Payment declined: {state.Status}");
                }
            }
        }

        internal static bool TryAddExternalPayment(IOrder order, IPaymentType paymentType, ICredentials credentials, decimal sum)
        {
            try
            {
                // The order is re-read by id so the payment lands on the order as it is now, not
                // on the instance the caller held.
                order = PluginContext.Operations.GetOrderById(order.Id);
                PluginContext.Operations.AddExternalPaymentItem(sum, false, null, null, paymentType, order, credentials, null);
                return true;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
                return false;
            }
        }

        /// <summary>
        /// Cancels the order's bank payment: an unpaid QR is closed, a paid one refunded by the sum of
        /// the order's payments of this type (all of it if the order holds none). Once per order.
        /// </summary>
        internal static void CancelPayment(IOrder order, IPaymentType paymentType, ICredentials credentials, string source)
        {
            // && binds before ||, so the order counts as refunded if its own id is listed, or if
            // it is a storno and the order it reverses is listed.
            if (RefundedOrders.Contains(order.Id) || order.StornedOrderId.HasValue && RefundedOrders.Contains(order.StornedOrderId.Value))
            {
                PluginContext.Log.Warn($"[{source}] Order #{order.Number}({order.Id}) was returned earlier");
                return;
            }

            var data = PluginContext.Operations.TryGetOrderExternalDataByKey(order, TinkoffSBPPlugin.ExternalDataOrder);
            if (string.IsNullOrEmpty(data))
                return;

            var qr = JsonConvert.DeserializeObject<QrResponse>(data);
            var state = TinkoffSBPPlugin.TinkoffApiClient.GetState(qr.PaymentId);
            // An unpaid QR is closed with no amount and the order is not marked, so a later call
            // asks the bank again.
            if (state.Status == "NEW" || state.Status == "FORM_SHOWED")
            {
                TinkoffSBPPlugin.TinkoffApiClient.Cancel(qr.PaymentId, null);
                PluginContext.Log.Info($"[{source}] Unpaid payment {qr.PaymentId} of order #{order.Number}({order.Id}) canceled.");
                return;
            }

            if (state.Status != "CONFIRMED" && state.Status != "PARTIAL_REFUNDED")
            {
                PluginContext.Log.Warn($"[{source}] Payment {qr.PaymentId} of order #{order.Number}({order.Id}) is {state.Status}: nothing to refund.");
                return;
            }

            // Example: payments of this type of 150.50 and 49.50 give 200, which is sent as 20000
            // kopecks; with no such payment the sum is 0 and a null amount is sent.
            var paid = order.Payments.Where(x => x.Type.Id == paymentType.Id).Sum(x => x.Sum);
            var result = TinkoffSBPPlugin.TinkoffApiClient.Cancel(qr.PaymentId, paid > 0 ? (long)(paid * 100) : (long?)null);
            // The order is marked only after Cancel returns, so if Cancel throws the order stays
            // unmarked and a later call can try again.
            RefundedOrders.Add(order.Id);
            PluginContext.Log.Info($"[{source}] Payment {qr.PaymentId} of order #{order.Number}({order.Id}) refunded: {result.Status}.");
        }
    }
}
