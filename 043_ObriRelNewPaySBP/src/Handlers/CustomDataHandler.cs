/*
 * Deletes an order's stored custom data, if there is any, and logs the deletion. Errors are logged
 * rather than passed to the caller.
 */
using System;
using ObriRel.NewPaySBP.CustomData;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.NewPaySBP.Handlers
{
    internal class CustomDataHandler
    {
        internal static void RemoveCustomData(IOrder order)
        {
            try
            {
                // Добавил проверку, чтобы не ругался на CustomDataDb.TryGet
                if (!CustomDataDb.ContainsById(order.Id))
                {
                    // Nothing is stored, so return without writing the log line below.
                    return;
                }

                CustomDataDb.Remove(order.Id);

                PluginContext.Log.Info($@"CustomData deleted from order {order.Number}.");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
        }
    }
}
