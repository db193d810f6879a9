/*
 * Handles the notification sent before an order is deleted. It logs the deletion and then, only
 * when the order carries BRAROTOR external data, asks PaymentHandler to cancel the payment,
 * logging any failure instead of rethrowing it.
 */
using System;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace ObriRel.BraroTor.Handlers
{
    internal class OrderHandler
    {
        internal static void OrderDeleted((IOrder order, IUser user, IViewManager viewManager) tuple)
        {
            PluginContext.Log.Info($"Order {tuple.order.Number} deleted");
            if (string.IsNullOrEmpty(PluginContext.Operations.TryGetOrderExternalDataByKey(tuple.order, "BRAROTOR")))
            {
                return;
            }
            try
            {
               PaymentHandler.CancelPayment(tuple.order);
            }
            catch (Exception e)
            {
               PluginContext.Log.Error(Helpers.GetInnerException(e));
            }
        }
    }
}
