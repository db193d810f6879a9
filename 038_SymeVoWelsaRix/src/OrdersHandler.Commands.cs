using System;
using System.Linq;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using SymeVo.WelsaRix.Extensions;

namespace SymeVo.WelsaRix
{
    /// <summary>The service's commands on an order of this terminal (delete it; pay, print and close it).</summary>
    internal static partial class OrdersHandler
    {
        /// <summary>Deletes the order in the front and reports it to the service as deleted.</summary>
        internal static async Task TryDeleteOrder(IOrder order)
        {
            var info = order.GetDeletedOrderInfo();
            AddToDeletedOrdersList(order.Id);
            RemoveOldCacheInfo(order);
            PluginContext.Operations.DeleteOrder(PluginContext.Operations.GetOrderById(order.Id), WelsaRixPlugin.Credentials);
            await WelsaRixPlugin.ApiClient.SendOrderStatus(info);
        }

        /// <summary>Adds the service's payment (already taken) of the payment type to the order.</summary>
        internal static void TryPayOrder(IOrder order, Guid paymentTypeId, decimal sum)
        {
            var paymentType = PluginContext.Operations.GetPaymentTypeById(paymentTypeId);
            PluginContext.Operations.AddExternalPaymentItem(sum, true, null, null, paymentType, PluginContext.Operations.GetOrderById(order.Id), WelsaRixPlugin.Credentials);
        }

        /// <summary>Sends the order's items not yet printed to the kitchen.</summary>
        internal static void TryPrintServiceCheque(IOrder order)
        {
            order = PluginContext.Operations.GetOrderById(order.Id);
            var items = order.Items.OfType<IOrderCookingItem>().Where(i => !i.Deleted && i.PrintTime == null).ToList();
            if (items.Count > 0)
                PluginContext.Operations.PrintOrderItems(order, items, WelsaRixPlugin.Credentials);
        }

        /// <summary>Closes the order with its payments.</summary>
        internal static void TryCloseOrder(IOrder order)
        {
            PluginContext.Operations.PayOrder(PluginContext.Operations.GetOrderById(order.Id), false, WelsaRixPlugin.Credentials);
        }
    }
}
