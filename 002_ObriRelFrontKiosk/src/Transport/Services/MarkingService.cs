/*
 * Exposes JSON-RPC methods that let kiosk clients check a product's commodity mark and pay an
 * order. For expected outcomes, both return a BaseSuccessWebSocketResponse of "OK" or "ERROR". A
 * JsonRpcException passes through unchanged, and any other exception is logged and turned into a
 * JSON-RPC internal error (-32603).
 */
using System;
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.DTO;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using System.Threading.Tasks;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public class MarkingService : JsonRpcService
    {
        [JsonRpcMethod]
        public BaseSuccessWebSocketResponse CheckMark(Guid productId, String commodityMark, decimal? itemPrice)
        {
            try
            {
                // When no external plugin provides the online check, the caller gets an ERROR
                // response rather than an RPC error.
                if (!FenvoDexPlugin.ExternalOperationsKioskService.HasOnlineCheck)
                {
                    PluginContext.Log.Error(
                            "External operations OnlineCheck is not available from any external plugins!");
                    return new BaseSuccessWebSocketResponse("ERROR");
                }

                // The external mark check's boolean result maps directly to OK or ERROR.
                return FenvoDexPlugin.ExternalOperationsKioskService.CheckMarkExternal(productId, commodityMark)
                    ? new BaseSuccessWebSocketResponse("OK")
                    : new BaseSuccessWebSocketResponse("ERROR");
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error in CheckMark", ex);
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        [JsonRpcMethod]
        public BaseSuccessWebSocketResponse PayOrder(Guid orderId)
        {
            try
            {
                var order = PluginContext.Operations.TryGetOrderById(orderId);
                // An unknown order id is reported as an ERROR response, not as an RPC error.
                if (order == null)
                {
                    return new BaseSuccessWebSocketResponse("ERROR");
                }

                var success = TryPayOrder(order);
                return success ? new BaseSuccessWebSocketResponse("OK") : new BaseSuccessWebSocketResponse("ERROR");
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error in PayOrder", ex);
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        /// <summary>
        /// Retries while the order is in use elsewhere. retryCount runs from 0 to 3, allowing at
        /// most four attempts, and each EntityAlreadyInUseException is followed by a 3-second wait.
        /// After the fourth failure it returns false, having waited about 12 seconds. Any other
        /// exception from PayOrder reaches the caller, which wraps it as -32603.
        /// </summary>
        private bool TryPayOrder(IOrder order)
        {
            int retryCount = 0;
            while (retryCount <= 3)
            {
                try
                {
                    PluginContext.Operations.PayOrder(order, true, PluginContext.Operations.GetDefaultCredentials());
                    return true;
                }
                catch (EntityAlreadyInUseException)
                {
                    retryCount++;
                    // Wait blocks the calling RPC thread for the whole delay.
                    Task.Delay(TimeSpan.FromSeconds(3)).Wait();
                }
            }
            return false;
        }
    }
}
