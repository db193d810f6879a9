/*
 * Runs an operation and turns any exception it throws into a JsonRpcException, so callers see only
 * JSON-RPC errors.
 */
using Get.Component.ExternalOperations.Exeptions;
using ObriRel.Front.Kiosk.DTO.Enums;
using Resto.Front.Api;
using System;
using AustinHarris.JsonRpc;
using ObriRel.Front.Kiosk.Services;

namespace ObriRel.Front.Kiosk.Transport
{
    public static class ExceptionHandler
    {
        public static TResult ExecuteWithExceptionHandling<TResult>(Func<TResult> action, string methodName)
        {
            try
            {
                return action();
            }
            catch (ExternalOperationException exc)
            {
                PluginContext.Log.Error($"Got error while execute operation {methodName} " +
                                        $"code: {exc.Code} message: {exc.Message}");
                // The external operation's code becomes the JSON-RPC error code, and
                // ApiErrorTypeEnum.Unknown is used when the code is null; the original exception
                // stays attached as the inner exception.
                throw new JsonRpcException((int)(exc.Code ?? (short)ApiErrorTypeEnum.Unknown), exc.Message, exc);
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in " + methodName, ex);
                // Any other exception becomes InternalError with the same message but no inner
                // exception.
                throw new JsonRpcException(CommonErrorCodes.InternalError, ex.Message, null);
            }
        }
    }


}
