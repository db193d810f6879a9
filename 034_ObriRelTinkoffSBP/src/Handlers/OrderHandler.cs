using System;
using ObriRel.TinkoffSBP.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace ObriRel.TinkoffSBP.Handlers
{
    internal static class OrderHandler
    {
        /// <summary>
        /// Before an order carrying a QR payment is deleted, its bank payment is refunded (or the
        /// unpaid QR closed); errors are only logged, so the deletion goes on.
        /// </summary>
        internal static void OrderDeleted((IOrder order, IUser user, IViewManager viewManager) tuple)
        {
            PluginContext.Log.Info($"Order {tuple.order.Number} deleted");
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(tuple.order, TinkoffSBPPlugin.ExternalDataOrder)))
                return;
            try
            {
                if (PluginSettingsHelper.TryGetPayment(out var paymentType) && PluginSettingsHelper.TryGetCredentials(out var credentials))
                    PaymentHandler.CancelPayment(tuple.order, paymentType, credentials, nameof(OrderDeleted));
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"{e}");
            }
        }
    }
}
