/*
 * Handles an order deletion. If the order has a stored QR and no refund was sent for it or for the
 * order it storned, it asks the payment service for the current state and requests a refund when
 * the status is not NotPaid. Errors are logged, and the API client is disposed on every path that
 * creates it.
 */
using System;
using ObriRel.NewPaySBP.CustomData;
using ObriRel.NewPaySBP.DTOs;
using ObriRel.NewPaySBP.Properties;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace ObriRel.NewPaySBP.Handlers
{
    internal class OrderHandler
    {
        internal static void OrderDeleted((IOrder order, IUser user, IViewManager viewManager) tuple)
        {
            PluginContext.Log.Info($"Order {tuple.order.Number} deleted");

            // Without stored QR data there is no sale token to check, so nothing is done.
            if (!CustomDataDb.TryGet(tuple.order.Id, out CustomDataOrder custDataOrder) || string.IsNullOrEmpty(custDataOrder.QrInfo))
            {
                return;
            }

            // PaymentHandler.RefundedOrders is shared with ReturnPayment, so a refund already sent
            // for this order or its storned original is not repeated.
            if (PaymentHandler.RefundedOrders.Contains(tuple.order.Id)
                || (tuple.order.StornedOrderId.HasValue && PaymentHandler.RefundedOrders.Contains(tuple.order.StornedOrderId.Value)))
            {
                return;
            }

            ApiClient? apiClient = null;
            try
            {
                apiClient = new ApiClient(Settings.Default.BaseUrl);
                var qrInfo = JsonConvert.DeserializeObject<QrResponse>(custDataOrder.QrInfo);
                var paymentState = apiClient.GetState(qrInfo.SaleToken);

                // Возвращаем оплату только в том случае если она оплачена
                if (paymentState.Status != PaymentStatusTypes.NotPaid)
                {
                    PluginContext.Log.Info($"Refund payment for Order #{tuple.order.Number}[{tuple.order.Id}] after handling exception.");
                    // ReturnPayment repeats the duplicate and custom-data checks, and adds the id
                    // to RefundedOrders after the API call.
                    PaymentHandler.ReturnPayment(tuple.order, "OrderDeleted", apiClient);
                }
                return;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
            finally
            {
                apiClient?.Dispose();
            }
        }
    }
}
