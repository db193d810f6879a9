/*
 * Exposes JSON-RPC methods that update stocks, delete an order, and pay and close an order. Each
 * method logs any exception and rethrows it as a JsonRpcException with code 500 and the
 * exception's message. On success, each method replies with an "OK" response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Get.Component.JsonRpc.Attributes;
using Get.Component.JsonRpc.Exceptions;
using SymeVo.WelsaRix.Dtos;
using SymeVo.WelsaRix.Handlers;
using SymeVo.WelsaRix.Structures;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace SymeVo.WelsaRix.WebSocket
{
    public class WebSocketMethods
    {
        [JsonRpcMethod("")]
        public object UpdateStocks(object updatePricesRequest)
        {
            try
            {
                var productsInfo = new List<ProductInfoResponse>();
                // The payload is first parsed as a list. If that fails with a serialization error,
                // it is parsed as a single object and wrapped in a one-element list.
                try
                {
                    productsInfo = JsonConvert.DeserializeObject<List<ProductInfoResponse>>(updatePricesRequest.ToString());
                }
                catch (JsonSerializationException)
                {
                    var product = JsonConvert.DeserializeObject<ProductInfoResponse>(updatePricesRequest.ToString());
                    productsInfo.Add(product);
                }
                // A JSON null makes the list null, and it is rejected here just like an empty
                // array.
                if(productsInfo == null || !productsInfo.Any()) throw new Exception("UpdatePricesRequest is null or empty");
                WelsaRixPlugin.MenuServices.UpdateStocks(productsInfo);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in UpdateStocks", ex);
                // The full exception goes only to the log; the caller receives just its message.
                throw new JsonRpcException(500, ex.Message, null);
            }
            return new RpcResponse<string>("OK");
        }

        /// <summary>
        /// The order must exist in this terminal; a missing id is logged and answered with an error.
        /// </summary>
        [JsonRpcMethod("")]
        public async Task<object> DeleteOrder(Guid orderId, string reason, int paygineOrderId)
        {
            try
            {
                // A null from TryGetOrderById is turned into an exception, so a missing order goes
                // through the same catch as other failures.
                var order = PluginContext.Operations.TryGetOrderById(orderId)
                            ?? throw new Exception($"Order not found by id '{orderId}'");
                // The deletion is awaited, so exceptions it throws are caught below rather than
                // lost in the task.
                await OrdersHandler.TryDeleteOrder(order);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{nameof(DeleteOrder)} id '{orderId}'", ex);
                throw new JsonRpcException(500, ex.Message, null);
            }
            return new RpcResponse<string>("OK");
        }

        [JsonRpcMethod("")]
        public object CloseOrder(Guid orderId, Guid paymentTypeId, decimal sum)
        {
            try
            {
                var order = PluginContext.Operations.TryGetOrderById(orderId)
                            ?? throw new Exception($"Order not found by id '{orderId}'");
                // Payment, service cheque and closing run in this order; an exception at any step
                // skips the steps after it.
                OrdersHandler.TryPayOrder(order, paymentTypeId, sum);
                OrdersHandler.TryPrintServiceCheque(order);
                OrdersHandler.TryCloseOrder(order);
                // This line is reached only after all three steps have returned without an
                // exception.
                PluginContext.Log.Info($"Order #{order.Number} [{orderId}] closed successfully");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{nameof(CloseOrder)} id '{orderId}'", ex);
                throw new JsonRpcException(500, ex.Message, null);
            }
            return new RpcResponse<string>("OK");
        }
    }
}
