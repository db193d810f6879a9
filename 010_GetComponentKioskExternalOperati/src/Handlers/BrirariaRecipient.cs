/*
 * Exposes typed handlers as named external operations of the front API and logs each call's
 * request and response. Each registration wraps a Func in a byte-array callback: it deserializes
 * an ExternalOperationRequest, invokes the Func on its Params, and serializes a success or failure
 * ExternalOperationResponse tagged with the plugin type. Static factories build a loyalty or sbp
 * subclass, have it register its operations, and log the executing assembly version. Every
 * registration handle goes into one CompositeDisposable, so a single Dispose call releases them
 * together.
 */
using System;
using System.Reactive.Disposables;
using System.Reflection;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Sbp;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace Get.Component.KioskExternalOperations.Handlers
{
    public class BrirariaRecipient : IDisposable
    {
        private string _brirariaName;
        /// <summary>
        /// Copied into every response built by CallBack, success or failure alike.
        /// </summary>
        private string _pluginType;
        /// <summary>
        /// Holds one handle per RegisterExternalOperations call, in registration order.
        /// </summary>
        private readonly CompositeDisposable _disposables;

        public BrirariaRecipient(string brirariaName, string brirariaType)
        {
            _brirariaName = brirariaName;
            _pluginType = brirariaType;
            _disposables = new CompositeDisposable();
        }

        /// <summary>
        /// Without an explicit operation set, the loyalty plugin finds processor classes by
        /// scanning loaded assemblies.
        /// </summary>
        public static BrirariaLoyaltyPlugin RegisterBrirariaLoyaltyComponent(string brirariaName)
        {
            var plugin = new BrirariaLoyaltyPlugin(brirariaName);
            plugin.RegisterAllExternalOperations();
            PluginContext.Log.Info($"External operation loyalty recipient version is: {Assembly.GetExecutingAssembly().GetName().Version}");
            return plugin;
        }

        public static BrirariaLoyaltyPlugin RegisterBrirariaLoyaltyComponent(string brirariaName, LoyaltyExternalOperations externalOperations)
        {
            var plugin = new BrirariaLoyaltyPlugin(brirariaName);
            plugin.RegisterAllExternalOperations(externalOperations);
            PluginContext.Log.Info($"External operation loyalty recipient version is: {Assembly.GetExecutingAssembly().GetName().Version}");
            return plugin;
        }

        public static BrirariaSbpPlugin RegisterBrirariaSbpComponent(string brirariaName, SbpExternalOperations externalOperations)
        {
            var plugin = new BrirariaSbpPlugin(brirariaName);
            plugin.RegisterAllExternalOperations(externalOperations);
            PluginContext.Log.Info($"External operation sbp recipient version is: {Assembly.GetExecutingAssembly().GetName().Version}");
            return plugin;
        }

        /// <summary>
        /// Must stay public, instance and generic with two type arguments, because
        /// BrirariaLoyaltyPlugin finds it by name with BindingFlags.Public | BindingFlags.Instance
        /// and closes it with MakeGenericMethod.
        /// </summary>
        public void RegisterExternalOperations<K, V>(string brirariaMethodName, Func<K, V> func)
        {
            // Item1 of the incoming value is the serialized request; the returned bytes are the
            // serialized response.
            _disposables.Add(PluginContext.Operations.RegisterExternalOperation(
                _brirariaName,
                brirariaMethodName,
                x => CallBack(x.Item1, brirariaMethodName, func)));

            PluginContext.Log.Info($"RegisteredOperation [{brirariaMethodName}]");
        }

        /// <summary>
        /// Exceptions raised inside the try block never leave this method and come back to the
        /// caller as a failure response.
        /// </summary>
        private byte[] CallBack<Request, Response>(byte[] byteArr, string methodName, Func<Request, Response> func)
        {
            ExternalOperationResponse<Response> response;
            try
            {
                // A payload that deserializes to null becomes a failure with the message
                // "Incorrect request".
                var request = ByteConvertHelper.ConvertByteArrayToType<ExternalOperationRequest<Request>>(byteArr)
                              ?? throw new ExternalOperationException("Incorrect request");
                PluginContext.Log.Info($"Called [{methodName}] operationId {request.CorrelationId}");
                PluginContext.Log.Info($"➡️➡️➡️ Request from ext plugin:\n{JsonConvert.SerializeObject(request)}");
                response = ExternalOperationResponse<Response>.Success(func.Invoke(request.Params), _pluginType);
            }
            catch (ExternalOperationException ex)
            {
                // Operation exceptions are passed through unchanged, so their own details reach
                // the caller.
                response = ExternalOperationResponse<Response>.Failure(ex, _pluginType);
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped first, so every failure has the same
                // ExternalOperationException shape.
                response = ExternalOperationResponse<Response>.Failure(new ExternalOperationException(ex), _pluginType);
            }

            PluginContext.Log.Info($"⬅️⬅️⬅️ Response to ext plugin:\n{JsonConvert.SerializeObject(response)}");

            return ByteConvertHelper.ConvertToByteArray(response);
        }

        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
