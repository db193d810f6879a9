/*
 * Runs an RPC method body and turns every failure into a JsonRpcException, so callers always get a
 * JSON-RPC error. External-operation errors keep their code and message, existing JSON-RPC errors
 * pass through unchanged, and anything else becomes InternalError.
 */
using System;
using AustinHarris.JsonRpc;
using Get.Component.ExternalOperations.Exeptions;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Socket
{
    public static class ExceptionHandler
    {
        public static TResult ExecuteWithExceptionHandling<TResult>(Func<TResult> action, string methodName)
        {
            try
            {
                return action();
            }
            catch (ExternalOperationException externalOperationException)
            {
                PluginContext.Log.Error($"Got error while execute operation {methodName} code: {externalOperationException.Code} message: {externalOperationException.Message}");
                // When Code is null the fallback code 2041 is used; the caught exception is passed
                // on as the third argument.
                throw new JsonRpcException(externalOperationException.Code ?? 2041, externalOperationException.Message, externalOperationException);
            }
            // Перехватываем JsonRpcException и выбрасываем дальше,
            // чтобы ошибки в формате json-rpc не попали в общий catch Exception, где формат json-rpc перетирается
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in " + methodName, ex);
                // Only the message reaches the client; the exception itself is logged above and is
                // not attached to the error.
                throw new JsonRpcException((int)JsonRpcErrorCode.InternalError, ex.Message, null);
            }
        }
    }
}
