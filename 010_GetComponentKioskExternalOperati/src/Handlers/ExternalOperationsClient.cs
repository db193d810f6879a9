/*
 * Exposes plugin processor methods as named external operations that other plugins call with
 * serialized byte payloads. The constructor maps the plugin type to a processor interface and
 * scans every loaded assembly for concrete classes implementing it. Each implemented method
 * becomes a delegate, registered under the client name and its operation name. Each call is
 * deserialized, dispatched, wrapped as a success or failure response and serialized back to bytes.
 * Registration handles live in a shared CompositeDisposable until Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using Get.Component.KioskExternalOperations.Models.Sbp;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace Get.Component.KioskExternalOperations.Handlers
{
    public class ExternalOperationsClient : IDisposable
    {
        private readonly string _brirariaName;
        private readonly string _brirariaType;

        /// <summary>
        /// Collects the handle from each RegisterExternalOperation call so Dispose can release
        /// every registration at once.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public ExternalOperationsClient(string brirariaName, ExternalServicePluginType brirariaType)
        {
            _brirariaName = brirariaName;
            _brirariaType = brirariaType.ToString();

            // A value outside the three known plugin types throws here, before anything is logged
            // or registered.
            var brirariaPluginInterfaceType = brirariaType switch
            {
                ExternalServicePluginType.Loyalty => typeof(ILoyaltyExternalOperationsProcessor),
                ExternalServicePluginType.Sbp => typeof(ISbpExternalOperationsProcessor),
                ExternalServicePluginType.Common => typeof(ICommonOperationsProcessor),
                _ => throw new ArgumentOutOfRangeException(nameof(brirariaType), brirariaType, "Unknown external service plugin type")
            };

            PluginContext.Log.Info(
                $"External operation client type: {_brirariaType} name: {_brirariaName} version : {Assembly.GetExecutingAssembly().GetName().Version}");
            
            // Registration happens inside the constructor, so operations are callable as soon as
            // construction returns.
            RegisterAllExternalOperations(brirariaPluginInterfaceType);
        }

        public void RegisterExternalOperations<K, V>(string brirariaMethodName, Func<K, V> func)
        {
            // The registered callback uses only Item1 of its argument as the request bytes. Method
            // name and delegate are captured for logging and dispatch.
            _disposables.Add(PluginContext.Operations.RegisterExternalOperation(_brirariaName, brirariaMethodName, x => ExternalOperationCallback(x.Item1, brirariaMethodName, func)));
            PluginContext.Log.Info("RegisteredOperation [" + brirariaMethodName + "]");
        }

        /// <summary>
        /// No exception escapes to the caller. An ExternalOperationException becomes a Failure
        /// response as is, and any other exception is wrapped in one first. A response is
        /// serialized and returned in every case.
        /// </summary>
        private byte[] ExternalOperationCallback<Request, Response>(byte[] byteArr, string methodName, Func<Request, Response> func)
        {
            ExternalOperationResponse<Response> jsonResult;

            try
            {
                // A null deserialization result is turned into an "Incorrect request" failure
                // rather than passing null Params to the delegate.
                var request = ByteConvertHelper.ConvertByteArrayToType<ExternalOperationRequest<Request>>(byteArr) ??
                              throw new ExternalOperationException("Incorrect request");
                PluginContext.Log.Info($"Called [{methodName}] operationId {request.CorrelationId}");
                PluginContext.Log.Info("➡️➡️➡️ Request from ext plugin:\n" + JsonConvert.SerializeObject(request));

                jsonResult =
                    ExternalOperationResponse<Response>.Success(func(request.Params), _brirariaType);
            }
            catch (ExternalOperationException e)
            {
                jsonResult = ExternalOperationResponse<Response>.Failure(e, _brirariaType);
            }
            catch (Exception e)
            {
                jsonResult =
                    ExternalOperationResponse<Response>.Failure(new ExternalOperationException(e), _brirariaType);
            }

            PluginContext.Log.Info("⬅️⬅️⬅️ Response to ext plugin:\n" + JsonConvert.SerializeObject(jsonResult));
            return ByteConvertHelper.ConvertToByteArray(jsonResult);
        }

        private void RegisterAllExternalOperations(Type brirariaOperationsType)
        {
            // Maps implementation method names to operation names. It is indexed by method.Name
            // for both the skip warning and the registration below.
            var brirariaDict = ExternalOperationsReflectionHelper.GetMethodNameByOperationName(brirariaOperationsType);

            var assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
                foreach (var type in ExternalOperationsReflectionHelper.GetLoadableTypes(assembly))
                    if (type.IsClass && !type.IsAbstract && brirariaOperationsType.IsAssignableFrom(type))
                    {
                        // Keeps public methods not declared by object that the helper matches to
                        // the chosen interface.
                        var interfaceMethods = type.GetMethods().Where(m =>
                            m.DeclaringType != typeof(object) &&
                            ExternalOperationsReflectionHelper.IsMethodFromBrirariaInterface(type, m, brirariaOperationsType));

                        foreach (var method in interfaceMethods)
                        {
                            if (method.GetCustomAttribute<MethodNotImplementedAttribute>() != null)
                            {
                                PluginContext.Log.Warn($"External operation with name: {brirariaDict[method.Name]} will be ignored, because it is not implemented");
                                continue;
                            }

                            // A fresh instance is created for every method, not per class, so
                            // methods of one class share no instance state. The factory hook takes
                            // precedence when it is set.
                            var operationsInstance = ExternalOperationInstanceFactory.CreateInstance != null
                                ? ExternalOperationInstanceFactory.CreateInstance.Invoke(type)
                                : Activator.CreateInstance(type);

                            var methodDelegate =
                                ExternalOperationsReflectionHelper.CreateOperationDelegate(method,
                                    operationsInstance);
                            // Only the first parameter is used, so each operation method takes its
                            // whole request as a single argument.
                            var parameterType = method.GetParameters()[0].ParameterType;
                            var returnType = method.ReturnType;

                            // The generic arguments are known only at runtime, so
                            // RegisterExternalOperations is closed over the parameter and return
                            // types through reflection.
                            typeof(ExternalOperationsClient).GetMethod(nameof(RegisterExternalOperations), BindingFlags.Instance | BindingFlags.Public)
                                .MakeGenericMethod(parameterType, returnType)
                                .Invoke(this, new object[] { brirariaDict[method.Name], methodDelegate });
                        }
                    }
        }

        /// <summary>
        /// Disposing the composite releases every operation registered by this client.
        /// </summary>
        public void Dispose()
        {
            _disposables.Dispose();
        }
    }
}
