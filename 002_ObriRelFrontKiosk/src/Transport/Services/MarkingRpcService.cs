/*
 * Exposes two JSON-RPC methods for the kiosk: checking a commodity mark for a product and paying
 * an existing order. Each returns an OK or ERROR response for ordinary outcomes. Each passes
 * JsonRpcException through unchanged, and logs any other exception before rethrowing it as an
 * internal error. Payment retries while another process holds the order.
 */
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.DTO;
using Resto.Front.Api;
using System;
using System.Threading.Tasks;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Exceptions;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public class MarkingRpcService : JsonRpcService, IMarkingService
    {
        /// <summary>
        /// -32603 is the JSON-RPC 2.0 internal error code, used here for every unexpected
        /// exception.
        /// </summary>
        private const int InternalErrorCode = -32603;

        [JsonRpcMethod("")]
        public BaseSuccessWebSocketResponse CheckMark(Guid productId, string commodityMark, decimal? itemPrice)
        {
            try
            {
                var result = FenvoDexPlugin.ExternalOperationsKioskService.CheckMarkExternal(
                    productId, commodityMark);

                // A false result from the external check becomes an ERROR response rather than an
                // exception.
                return result ?
                    new BaseSuccessWebSocketResponse("OK") :
                    new BaseSuccessWebSocketResponse("ERROR");
            }
            catch (JsonRpcException)
            {
                // Rethrown as is so the general handler below does not rewrap it with the internal
                // error code.
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in CheckMark", e);
                throw new JsonRpcException(InternalErrorCode, e.Message, null);
            }
        }        
        
        [JsonRpcMethod("")]
        public BaseSuccessWebSocketResponse PayOrder(Guid orderId)
        {
        	try
        	{
                var order = PluginContext.Operations.TryGetOrderById(orderId);
                // A missing order is reported as an ERROR response, not as an RPC error.
                if (order == null)
                {
                	return new BaseSuccessWebSocketResponse("ERROR");
                }

                var result = TryPayOrder(order);

                return result ?
                     new BaseSuccessWebSocketResponse("OK") :
                     new BaseSuccessWebSocketResponse("ERROR");
        	}
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got error in PayOrder", e);
                throw new JsonRpcException(InternalErrorCode, e.Message, null);
            }
        }

        private bool TryPayOrder(IOrder order)
        {
            const int retryCount = 3;
            
            // The inclusive bound gives four attempts (i = 0 to 3). Each in-use failure waits
            // three seconds, so four of them block the caller about twelve seconds before false is
            // returned.
            for(var i = 0; i <= retryCount; i++)
        	{
		        try
		        {
		            // Any exception other than EntityAlreadyInUseException leaves the loop at once
		            // and reaches PayOrder's handler.
		            PluginContext.Operations.PayOrder(
		                order,
		                true,
		                PluginContext.Operations.GetDefaultCredentials(),
		                (ChequeAdditionalInfo)null);
		
		            return true;
		        }
		        catch (EntityAlreadyInUseException)
		        {
		            // Заказ уже оплачивается другим процессом
		            // Выжидаем пока процесс оплаты будет окончен                
		            Task.Delay(TimeSpan.FromSeconds(3)).Wait();
		        }
        	}
            
            
            return false;
		}
    }
}
