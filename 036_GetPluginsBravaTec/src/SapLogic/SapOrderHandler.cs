namespace Get.Plugins.BravaTec.SapLogic
{
    using System;
    using System.Collections.Generic;
    using Get.Plugins.BravaTec.Helpers;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;

    /// <summary>
    /// Sends each closed order to SAP as a sale, and each deleted order that had been closed as a
    /// return. Only the terminal that last changed the order sends it, and each order is sent once
    /// per kind; a failed send is kept by ExternalDBApiClient in NotSendSapOrdersCache.
    /// </summary>
    internal static class SapOrderHandler
    {
        private static readonly HashSet<Guid> SentSales = new HashSet<Guid>();
        private static readonly HashSet<Guid> SentReturns = new HashSet<Guid>();

        internal static void OrderClosed(IOrder order) => Send(order, false, SentSales);

        internal static void OrderDeleted(IOrder order)
        {
            // An order deleted before it was ever closed was never sent as a sale.
            if (order.CloseTime == null)
            {
                return;
            }

            Send(order, true, SentReturns);
        }

        private static async void Send(IOrder order, bool isRefund, HashSet<Guid> sent)
        {
            try
            {
                if (BravaTecHandler.IsOrderWasClosedNotInCurrentTerminal(order, "SAP"))
                {
                    return;
                }

                lock (sent)
                {
                    if (!sent.Add(order.Id))
                    {
                        return;
                    }
                }

                PluginContext.Log.Info($"Sending order #{order.Number} to SAP ({(isRefund ? "return" : "sale")})");
                if (!await ExternalDBApiClient.SendOrder(order, isRefund))
                {
                    PluginContext.Log.Warn($"SAP did not accept order #{order.Number}.");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Sending order #{order.Number} to SAP failed: {ex}");
            }
        }
    }
}
