using Newtonsoft.Json;
using ObriRel.TinkoffSBP.DTOs;
using ObriRel.TinkoffSBP.Handlers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;

namespace ObriRel.TinkoffSBP.Helpers
{
    internal static class StringHelper
    {
        /// <summary>
        /// Opens a bank payment for the order's unpaid sum, gets its SBP payload and stores both on
        /// the order (TinkoffSBPPlugin.ExternalDataOrder); returns the payload the QR is drawn from.
        /// </summary>
        internal static string GetQr(IOrder order, IPaymentType paymentType, ICredentials credentials, IOperationService os = null)
        {
            os = os ?? PluginContext.Operations;
            var amount = (long)(PaymentHandler.GetOrderResultSum(order) * 100);
            var payment = TinkoffSBPPlugin.TinkoffApiClient.Init(amount, order.Id.ToString(), $"Заказ №{order.Number}");
            var qr = TinkoffSBPPlugin.TinkoffApiClient.GetQr(payment.PaymentId);
            var qrResponse = new QrResponse { PaymentId = payment.PaymentId, OrderId = payment.OrderId, Amount = payment.Amount, Data = qr.Data };
            os.AddOrderExternalData(TinkoffSBPPlugin.ExternalDataOrder, JsonConvert.SerializeObject(qrResponse), false, order, credentials);
            PluginContext.Log.Info($"QR for order #{order.Number}({order.Id}): payment {payment.PaymentId}, {amount} kop.");
            return qr.Data;
        }
    }
}
