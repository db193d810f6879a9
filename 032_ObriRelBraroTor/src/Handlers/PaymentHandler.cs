/*
 * Refunds an order's QR payment. CancelPayment reads the stored creation response from the order's
 * external data and uses CheckState to confirm the payment was accepted. It then requests a refund
 * for the plugin's payment sum and records the order id so the refund is not repeated. Both
 * methods block the calling thread through .Result, and CheckState also sleeps between polls.
 */
using ObriRel.BraroTor.DTOs;
using ObriRel.BraroTor.Handlers;
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ObriRel.BraroTor.Handlers
{
    public class PaymentHandler
    {

        /// <summary>
        /// Process-wide record of refunded order ids, kept only in memory for the life of the
        /// process.
        /// </summary>
        public static List<Guid> RefundedOrders = new List<Guid>();
        public static bool CancelPayment(Resto.Front.Api.Data.Orders.IOrder order)
        {
            // && binds tighter than ||. After the original order is refunded, a storno order whose
            // StornedOrderId points to it is refused too.
            if (RefundedOrders.Contains(order.Id) || order.StornedOrderId.HasValue && RefundedOrders.Contains(order.StornedOrderId.Value))
            {
                PluginContext.Log.Warn($"Order #{order.Number}({order.Id}) was returned earlier");
                return false;
            }
            PluginContext.Log.Info($"{nameof(CancelPayment)} for order #{order.Number}({order.Id})");

            var orderExternalData = PluginContext.Operations.TryGetOrderExternalDataByKey(order, "BRAROTOR");
            // No stored creation response means no QR payment, so the method returns false without
            // logging.
            if (string.IsNullOrEmpty(orderExternalData))
            {
                return false;
            }

            var qrResponse = JsonConvert.DeserializeObject<QrResponse>(orderExternalData);

            // This can block for up to QrExpiryTime minutes while the payment status is polled.
            if (!CheckState(qrResponse))
            {
                PluginContext.Log.Warn($"CancelPayment operation completed for Order #{order.Number} ({order.Id}): The order was successfully refunded, but QrRefund was not executed due to the absence of payment.");
                return false;
            }

            PluginContext.Log.Info("Send CancelPayment \n" + JsonConvert.SerializeObject(JsonConvert.DeserializeObject(orderExternalData), Formatting.Indented));
            // The sum is multiplied by 100 and truncated to int, so 150.505 gives 15050.
            var response = BraroTorPlugin.MirorelApiClient.QrRefund(qrResponse, (int)(Helpers.GetMirorelPaymentsSum(order) * 100)).Result;
            // Any non-null response counts as a refund; its code is not examined here.
            if (response != null)
            {
                RefundedOrders.Add(order.Id);
                PluginContext.Log.Info($"Successfully refunded order #{order.Number}({order.Id}) payment.");
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Polls the payment status every 10 seconds until it is ACCEPTED, EXPIRED or DECLINED, or
        /// until the QR lifetime (QrExpiryTime) has passed since the first poll: then not paid.
        /// </summary>
        public static bool CheckState(QrResponse qrResponse)
        {
            try
            {
                // The deadline is fixed once, before the first poll.
                var expiry = DateTime.Now.AddMinutes(Properties.Settings.Default.QrExpiryTime);
                while (true)
                {
                    var qrdStatusResponse = BraroTorPlugin.MirorelApiClient.QetQrdStatus(qrResponse).Result;
                    if (qrdStatusResponse == null)
                    {
                        return false;
                    }
                    Helpers.LogStateResponse(qrdStatusResponse);

                    // If Data is null, the status compares as null and polling continues.
                    if (qrdStatusResponse.Data?.Status == "ACCEPTED")
                    {
                        return true;
                    }

                    if (qrdStatusResponse.Data?.Status == "EXPIRED" ||
                        qrdStatusResponse.Data?.Status == "DECLINED")
                    {
                        PluginContext.Log.Error($"An error occurred while trying to get state.\r" +
                            $"Status {qrdStatusResponse.Data.Status}");
                        return false;
                    }
                    // The deadline is checked only after a response, so at least one poll always
                    // happens.
                    if (DateTime.Now > expiry)
                    {
                        return false;
                    }
                    Thread.Sleep(10000);
                }
            }
            catch (Exception e)
            {
                // Any exception, including an AggregateException from .Result, is logged and
                // treated as not paid.
                PluginContext.Log.Error(Helpers.GetInnerException(e));
                return false;
            }
        }
    }
}
