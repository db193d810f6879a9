/*
 * Routes kiosk loyalty and payment requests to other front plugins through the host's
 * external-operation calls. FillRegistry and CheckExternalOperations read the host's list of
 * published operations. AddExternalOperations records which plugins provide each known operation
 * name and under which module id, then resolves the configured loyalty provider to the plugin that
 * serves it. Each call method looks up a handler plugin by key in that shared registry, packs its
 * arguments into an RpcRequest and sends the bytes through CallExternalOperation. It then turns
 * the plugin's JSON reply into a typed result, a null result or a JsonRpcException. FillRegistry
 * has to run before any rescan, because the operation whitelist is set only there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AustinHarris.JsonRpc;
using BeOpen.Front.Helpers.ExternalOperations.RPC;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Model;
using ObriRel.Front.Kiosk.Socket;
using ObriRel.Front.Kiosk.Transport.Internal;
using ObriRel.Front.Kiosk.Transport.Services;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;

namespace ObriRel.Front.Kiosk.Services
{
    /// <summary>
    /// All state lives in static fields shared by every caller. The registry collections are only
    /// ever added to in this class, so a plugin, once registered, stays listed for the life of the
    /// process.
    /// </summary>
    internal static class RemoteCallService
    {
        /// <summary>
        /// Plugin name that ChangeOrderExternalNumberExternal matches against, ignoring case. It is
        /// also used as written to look up that plugin's module id.
        /// </summary>
        private static readonly string additionalPluginName = "FENVODEX_ADDITIONAL";

        #region Функции

        /// <summary>
        /// Operation names as published by the other plugins. FillRegistry copies all eleven into
        /// externalCommands, and only names in that list are ever recorded in the registry.
        /// </summary>
        private static readonly string identifyOperation = "identifyGuest";
        private static readonly string holdPaymentOperation = "holdPayment";
        private static readonly string cancelPaymentOperation = "cancelPayment";
        private static readonly string orderChangedOperation = "orderChanged";
        private static readonly string holdAuthOperation = "holdAuth";
        /// <summary>
        /// Unlike the other operations, this one is called on every registered plugin by
        /// GetAdditionalPrintInfo rather than on one handler chosen by key.
        /// </summary>
        private static readonly string additionallPrintOperation = "GetOrderAdditionalPrintInfoExternal";
        private static readonly string calculateAndHoldMoneyOperation = "calculateAndHoldMoney";
        private static readonly string calculateOperation = "calculate";
        private static readonly string checkinOperation = "checkin";
        private static readonly string addCouponOperation = "addCoupon";
        private static readonly string changeOrderExternalNumberOperation = "changeOrderExternalNumber";

        #endregion

        /// <summary>
        /// Maps an operation name to the plugin names that publish it, in registration order. A key
        /// is created only together with its first plugin, so a present key always has at least one
        /// handler, which is what the Has* properties rely on.
        /// </summary>
        private static readonly Dictionary<string, List<string>> externalServices = new Dictionary<string, List<string>>();
        /// <summary>
        /// Maps the loyalty provider's enum name to the plugin name actually registered for it,
        /// whose case may differ. It starts as a NaN pair, so GetExternalServiceName passes keys
        /// through unchanged until a provider has been resolved.
        /// </summary>
        private static KeyValuePair<string, string> loyaltyBrirariaPluginServiceName = new KeyValuePair<string, string>("NaN", "NaN");
        /// <summary>
        /// Holds each plugin name that has registered at least one whitelisted operation.
        /// CheckExternalOperations uses it to skip a rescan for a plugin it has already seen.
        /// </summary>
        private static readonly List<string> externalOperationsPlugins = new List<string>();
        /// <summary>
        /// Whitelist of operation names, assigned only in FillRegistry. AddExternalOperations reads
        /// it on every run, so any rescan before FillRegistry has no list to check against.
        /// </summary>
        private static List<string> externalCommands;
        /// <summary>
        /// Maps a plugin name to the module id reported with its first registered operation. Later
        /// ids reported for the same name are ignored.
        /// </summary>
        private static readonly Dictionary<string, int> externelPluginsModulId = new Dictionary<string, int>();
        /// <summary>
        /// Time of the last scan made by CheckExternalOperations. It starts at DateTime's default,
        /// so the first unfiltered check after startup always runs, even straight after
        /// FillRegistry.
        /// </summary>
        private static DateTime lastCheckTime;

        /// <summary>
        /// Each Has* flag is true once any plugin has published the operation. It does not say
        /// whether a plugin matches the key a later call will ask for, so, for example,
        /// HoldPaymentExternal can still return null while HasForeignPayment is true.
        /// </summary>
        public static bool HasAddCoupon => externalServices.ContainsKey(addCouponOperation);
        public static bool HasForeignIdentification => externalServices.ContainsKey(identifyOperation);
        public static bool HasForeignAuth => externalServices.ContainsKey(holdAuthOperation);
        public static bool HasForeignPayment => externalServices.ContainsKey(holdPaymentOperation);
        public static bool HasAdditionalPrint => externalServices.ContainsKey(additionallPrintOperation);
        public static bool HasCalculateAndHold => externalServices.ContainsKey(calculateAndHoldMoneyOperation);
        public static bool HasOrderChanged => externalServices.ContainsKey(orderChangedOperation);
        public static bool HasCheckin => externalServices.ContainsKey(checkinOperation);
        public static bool HasCalculate => externalServices.ContainsKey(calculateOperation);
        public static bool HasChangeOrderExternalNumber => externalServices.ContainsKey(changeOrderExternalNumberOperation);

        /// <summary>
        /// Returns the module id stored for a plugin name, or 0 when the name is unknown. The
        /// dictionary uses the default case-sensitive comparer, unlike the case-insensitive handler
        /// matching in the call methods: with "Abc" stored under id 5, the key "abc" yields 0.
        /// </summary>
        private static int GetExternalServiceId(string externalServiceName)
        {
            var externalPluginId = 0;
            int pluginId;
            if (externelPluginsModulId.TryGetValue(externalServiceName, out pluginId))
            {
                externalPluginId = pluginId;
            }
            return externalPluginId;
        }
        /// <summary>
        /// Swaps the loyalty provider's enum name for the registered plugin name and returns any
        /// other key unchanged. The comparison is exact: with provider Foo registered as plugin
        /// "FOO", the key "Foo" becomes "FOO", while "foo" is returned as it is.
        /// </summary>
        private static string GetExternalServiceName(string externalServiceName)
        {
            if (loyaltyBrirariaPluginServiceName.Key == externalServiceName)
            {
                return loyaltyBrirariaPluginServiceName.Value;
            }
            return externalServiceName;
        }

        /// <summary>
        /// Full initial scan that reads every published operation with no time or plugin filter,
        /// after setting the whitelist. Because AddExternalOperations ends with the loyalty
        /// provider check, this throws if the configured provider is unknown or no registered
        /// handler carries its name.
        /// </summary>
        public static void FillRegistry()
        {
            var extOperList = PluginContext.Operations.GetExternalOperations().ToList();
            externalCommands = new List<string> { additionallPrintOperation, identifyOperation, holdPaymentOperation, holdAuthOperation, cancelPaymentOperation, calculateAndHoldMoneyOperation, calculateOperation, checkinOperation, changeOrderExternalNumberOperation, orderChangedOperation, addCouponOperation };
            AddExternalOperations(extOperList);
        }

        /// <param name="immedetly">Выполнить без учета времени последнего вызова функции</param>
        public static void CheckExternalOperations(string externalPluginName = "", bool immedetly = false)
        {
            // A named plugin that has already contributed an operation is not rescanned at all, so
            // operations it publishes later are not picked up through this path.
            if (!string.IsNullOrWhiteSpace(externalPluginName) && externalOperationsPlugins.Contains(externalPluginName))
            {
                return;
            }
            // The host's full list is read on every call that gets this far and only narrowed
            // afterwards.
            var extOperList = PluginContext.Operations.GetExternalOperations().ToList();
            if (!string.IsNullOrWhiteSpace(externalPluginName))
            {
                // Item2 is the plugin name in the (id, name, operation) tuple. A named rescan
                // bypasses the one-hour throttle below.
                extOperList = extOperList.Where(x => x.Item2 == externalPluginName).ToList();
            }
            else
            {
                // Unnamed scans run at most once an hour unless immedetly is set. For example,
                // with the last check at 10:00, a call at 10:40 returns here and a call at 11:05
                // rescans.
                if (!immedetly && lastCheckTime.AddHours(1) > DateTime.Now)
                {
                    return;
                }
            }
            AddExternalOperations(extOperList);
            // The timestamp is also refreshed after a named rescan, which pushes the next unnamed
            // scan back an hour. It is not set when AddExternalOperations throws, so the next
            // unnamed call tries again.
            lastCheckTime = DateTime.Now;
        }

        /// <summary>
        /// Merges (id, name, operation) tuples into the registry, skipping operations outside the
        /// whitelist and plugin-operation pairs already present. It then validates the loyalty
        /// provider setting against everything registered so far. The validation runs on every
        /// call, even with an empty list, so a rescan that adds nothing can still throw.
        /// </summary>
        private static void AddExternalOperations(List<(int pluginID, string pluginName, string operationName)> pluginsExternalOperations)
        {
            foreach (var (pluginID, pluginName, operationName) in pluginsExternalOperations)
            {
                if (externalCommands.Contains(operationName))
                {
                    // The list is created right before its first plugin is added below, so an
                    // empty list never stays in the dictionary.
                    if (!externalServices.ContainsKey(operationName))
                    {
                        externalServices[operationName] = new List<string>();
                    }

                    //BRIRARIA плагин не обязательно указывать в настройках, можно забрать с openFront
                    if (!externalServices[operationName].Contains(pluginName))
                    {
                        // A plugin enters externalOperationsPlugins once, the first time any of
                        // its whitelisted operations is registered.
                        if (!externalOperationsPlugins.Contains(pluginName))
                        {
                            externalOperationsPlugins.Add(pluginName);
                        }
                        externalServices[operationName].Add(pluginName);
                        PluginContext.Log.Info($"Adding external processor for {operationName} from {pluginName}[{pluginID}].");

                        // Only the first id seen for a plugin name is kept, even if the same name
                        // later arrives with a different id.
                        if (!externelPluginsModulId.ContainsKey(pluginName))
                        {
                            externelPluginsModulId.Add(pluginName, pluginID);
                        }
                    }
                }
            }
            //Проверка loyaltyProvidera
            var error = string.Empty;
            var isFoundProvider = false;
            var availableProviders = " Available providers: ";
            // Walks every LoyaltyProviderTypes value, collecting names for the error text and
            // stopping at the first one whose name equals the setting, ignoring case. None counts
            // as a valid match but is left out of the listed names.
            foreach (var loyaltyProvider in Enum.GetValues(typeof(LoyaltyProviderTypes)).Cast<LoyaltyProviderTypes>())
            {
                if (loyaltyProvider != LoyaltyProviderTypes.None)
                {
                    availableProviders += $"'{loyaltyProvider}' ";
                }
                if (loyaltyProvider.ToString().ToLower() == Properties.Settings.Default.LoyaltyProvider.ToLower())
                {
                    // Sets the plugin-wide provider as a side effect, so every scan re-reads the
                    // setting and can change the provider.
                    FenvoDexPlugin.LoyaltyProvider = loyaltyProvider;
                    isFoundProvider = true;
                    break;
                }
            }
            if (!isFoundProvider)
            {
                error = $"Wrong loyalty provider '{Properties.Settings.Default.LoyaltyProvider}'. Loyalty will be disabled, select 'None' or any of available providers: {availableProviders}";
                PluginContext.Log.Error(error);
                // The exception leaves FillRegistry or CheckExternalOperations, but the registry
                // entries added above stay in place.
                throw new Exception(error);
            }
            if (FenvoDexPlugin.LoyaltyProvider == LoyaltyProviderTypes.None)
            {
                PluginContext.Log.Warn("Loyalty will be disabled. The provider is not configured.");
            }
            else if (externalServices.All(es => es.Value.All(v => v.ToLower() != FenvoDexPlugin.LoyaltyProvider.ToString().ToLower())))
            {
                // Reached when no registered handler, for any operation, has a name equal to the
                // provider's enum name ignoring case. For example, provider Foo with only a plugin
                // "Bar" registered fails here.
                error = $"The BRIRARIA loyalty plugin is not installed or running for loyalty provider from config '{Properties.Settings.Default.LoyaltyProvider}' [{FenvoDexPlugin.LoyaltyProvider}].";
                PluginContext.Log.Error(error);
                throw new Exception(error);
            }
            //Запись имени loyaltyProvider'a
            if (FenvoDexPlugin.LoyaltyProvider != LoyaltyProviderTypes.None)
            {
                // Stores the pair (enum name, registered plugin name). First cannot come up empty
                // here, because the check above guarantees at least one case-insensitive match.
                loyaltyBrirariaPluginServiceName = new KeyValuePair<string, string>(FenvoDexPlugin.LoyaltyProvider.ToString(),
                    externalServices.SelectMany(externalService => externalService.Value).First(value => value.ToLower() == FenvoDexPlugin.LoyaltyProvider.ToString().ToLower()));
                PluginContext.Log.Info($"Loyalty BRIRARIA plugin for '{FenvoDexPlugin.LoyaltyProvider}' successfully started.");
            }
        }

        /// <summary>
        /// Tells the plugin named by additionalPluginName about an order's new external number.
        /// Plugin failures and exceptions inside the try are only logged, never thrown. The
        /// registry indexer runs before the try, though, so an unregistered operation throws
        /// KeyNotFoundException; callers can test HasChangeOrderExternalNumber first. No connection
        /// check is made.
        /// </summary>
        public static void ChangeOrderExternalNumberExternal(Guid orderId, string newOrderExternalNumber)
        {
            // FirstOrDefault yields null when that plugin is not among the handlers. The call
            // below is still made with the null name, inside the try.
            var loyaltyPluginName = externalServices[changeOrderExternalNumberOperation].FirstOrDefault(h => h.Equals(additionalPluginName, StringComparison.OrdinalIgnoreCase));
            try
            {
                PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + changeOrderExternalNumberOperation);
                var data = new RpcRequest
                {
                    Params = new Dictionary<string, object>
                    {
                        { "orderId", orderId },
                        { "extOrderNumber", newOrderExternalNumber },
                    },
                };
                var request = Helper.RequestToByteArray(data);
                // The module id is looked up by additionalPluginName exactly as written, while the
                // call itself uses the name as registered.
                var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(additionalPluginName), loyaltyPluginName, changeOrderExternalNumberOperation, request);
                // This reply is decoded with Helper.ByteArrayToResponse, whereas the other methods
                // parse the UTF-8 JSON into ExternalPluginResponse directly.
                var response = Helper.ByteArrayToResponse(responseBytes);
                if (!response.Success)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + changeOrderExternalNumberOperation, response.Exception);
                }
                else
                {
                    PluginContext.Log.Info("External operation " + loyaltyPluginName + " " + changeOrderExternalNumberOperation + " success");
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Couldn`t call external operation {loyaltyPluginName} {changeOrderExternalNumberOperation}: {e}");
            }
        }

        /// <summary>
        /// Resolves the identifyGuest handler by provider key, checks that the current JSON-RPC
        /// connection is authorized, and maps the plugin's Params to GuestIdentificationResult.
        /// Every failure reaches the caller as a JsonRpcException: ERROR_AUTH_ERROR for an
        /// unauthorized connection, and the LoyaltyBRIRARIAError code for a missing handler, a
        /// plugin-side failure or any other exception.
        /// </summary>
        public static GuestIdentificationResult IdentifyGuestExternal(string loyaltyProvider, string identifier, string identifierType, string orderId, Guid? productId = null)
        {
            // Translates the loyalty provider's enum name into the registered plugin name before
            // matching.
            loyaltyProvider = GetExternalServiceName(loyaltyProvider);
            // Picks the first handler whose name equals the key, ignoring case. The result is null
            // when the operation or that plugin is not registered.
            var loyaltyPluginName = externalServices.ContainsKey(identifyOperation) ? externalServices[identifyOperation].FirstOrDefault(h => h.Equals(loyaltyProvider, StringComparison.OrdinalIgnoreCase)) : null;
            if (string.IsNullOrEmpty(loyaltyPluginName))
            {
                // loyaltyPluginName is null or empty at this point, so the message in effect names
                // only the key.
                var error = "Couldn`t call external operation " + loyaltyPluginName + " " + identifyOperation + " by service name " + loyaltyProvider;
                PluginContext.Log.Error(error);
                throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, error, null);
            }
            PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + identifyOperation);
            try
            {
                // The current JSON-RPC context value is cast to a Guid connection id, and a null
                // result from CheckAuthorization means that socket has not authorized. The
                // exception raised here is inside the try and passes through the first catch
                // unchanged.
                var connectionId = WebSocketServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                if (connectionId == null)
                {
                    throw new JsonRpcException(JsonResponseError.ErrorCode.ERROR_AUTH_ERROR, "Unauthorized", data: "Authorize first!");
                }
                var data = new RpcRequest
                {
                    Params = new Dictionary<string, object>
                    {
                        { "identifier", identifier },
                        { "identifierType", identifierType },
                        { "orderId", orderId }
                    },
                };
                var request = Helper.RequestToByteArray(data);
                var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(loyaltyProvider), loyaltyPluginName, identifyOperation, request);

                // The plugin's reply is UTF-8 JSON read into an object with Success, Exception and
                // Params.
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                if (!response.Success)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + identifyOperation + " \n" + response.Exception.Message);
                    throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + identifyOperation, response.Exception.Message);
                }
                // Params is serialized again and read back as the typed result. This round trip
                // maps whatever object Json.NET produced for Params onto GuestIdentificationResult
                // by property name.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<GuestIdentificationResult>(Newtonsoft.Json.JsonConvert.SerializeObject(response.Params));
            }
            catch (JsonRpcException e)
            {
                // Rethrowing here keeps JsonRpcExceptions, such as the auth and plugin failures
                // above, from being wrapped again by the general catch below.
                throw e;
            }
            catch (Exception e)
            {
                var error = "Couldn`t call external operation " + loyaltyPluginName + " " + identifyOperation;
                PluginContext.Log.Error($"{error}: {e}");
                throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, error, e.Message);
            }
        }

        /// <summary>
        /// Same flow as IdentifyGuestExternal, but for addCoupon: it sends the order id and the
        /// coupon, and maps Params to AddCouponResult. A plugin-side failure is thrown as
        /// JsonRpcExceptionWithAdditionalInfo, carrying the plugin's message both as data and as
        /// additional info.
        /// </summary>
        public static AddCouponResult AddCouponExternal(string loyaltyProvider, string coupon, string orderId)
        {
            loyaltyProvider = GetExternalServiceName(loyaltyProvider);
            var loyaltyPluginName = externalServices.ContainsKey(addCouponOperation) ? externalServices[addCouponOperation].FirstOrDefault(h => h.Equals(loyaltyProvider, StringComparison.OrdinalIgnoreCase)) : null;
            if (string.IsNullOrEmpty(loyaltyPluginName))
            {
                var error = "Couldn`t call external operation " + loyaltyPluginName + " " + addCouponOperation + " by service name " + loyaltyProvider;
                PluginContext.Log.Error(error);
                throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, error, null);
            }
            PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + addCouponOperation);
            try
            {
                var connectionId = WebSocketServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                if (connectionId == null)
                {
                    throw new JsonRpcException(JsonResponseError.ErrorCode.ERROR_AUTH_ERROR, "Unauthorized", data: "Authorize first!");
                }

                var data = new RpcRequest
                {
                    Params = new Dictionary<string, object>
                    {
                        { "orderId", orderId },
                        { "coupon", coupon }
                    },
                };
                var request = Helper.RequestToByteArray(data);
                var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(loyaltyProvider), loyaltyPluginName, addCouponOperation, request);

                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                if (!response.Success)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + addCouponOperation + " \n" + response.Exception.Message);
                    throw new JsonRpcExceptionWithAdditionalInfo((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + addCouponOperation, response.Exception.Message, response.Exception.Message);
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<AddCouponResult>(Newtonsoft.Json.JsonConvert.SerializeObject(response.Params));
            }
            catch (JsonRpcException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                var error = "Couldn`t call external operation " + loyaltyPluginName + " " + identifyOperation;
                PluginContext.Log.Error(error, e);
                throw new JsonRpcException(3701, error, e.Message);
            }
        }

        /// <summary>
        /// Runs holdAuth on the handler matching paymentSystemKey, sending the external payment id,
        /// the pass, the translated key and the order id. Unlike IdentifyGuestExternal, an unknown
        /// key is not an error: the method logs a warning and returns null, so callers must test
        /// the result.
        /// </summary>
        internal static AuthHoldResult HoldAuthExternal(string extPaymentId, string paymentSystemKey, string extPaymentPass, string orderId)
        {
            paymentSystemKey = GetExternalServiceName(paymentSystemKey);
            var loyaltyPluginName = externalServices.ContainsKey(holdAuthOperation) ? externalServices[holdAuthOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (!string.IsNullOrWhiteSpace(loyaltyPluginName))
            {
                try
                {
                    PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + holdAuthOperation);

                    var connectionId = WebSocketServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (connectionId == null)
                    {
                        throw new JsonRpcException(JsonResponseError.ErrorCode.ERROR_AUTH_ERROR, "Unauthorized", data: "Authorize first!");
                    }
                    var data = new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                        {
                            { "extPaymentId", extPaymentId },
                            { "extPaymentPass", extPaymentPass },
                            { "paymentSystemKey", paymentSystemKey },
                            { "orderId", orderId },
                        },
                    };
                    var request = Helper.RequestToByteArray(data);
                    var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(paymentSystemKey), loyaltyPluginName, holdAuthOperation, request);

                    var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                    if (!response.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + holdAuthOperation + "\n" + JsonConvert.SerializeObject(response.Exception));
                        // Here the whole plugin Exception object goes into the JsonRpcException
                        // data, not just its message.
                        throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + holdAuthOperation, response.Exception);
                    }
                    var resObj = Newtonsoft.Json.JsonConvert.SerializeObject(response.Params);
                    var holdPaymentResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<AuthHoldResult>(resObj);
                    return holdPaymentResponse;
                }
                catch (JsonRpcException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + holdAuthOperation, e);
                    throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + holdAuthOperation, e.Message);
                }
            }
            PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + holdAuthOperation + " function.");
            return null;
        }

        /// <summary>
        /// Same pattern as HoldAuthExternal, but for holdPayment: it sends customer, order, the
        /// integer paymentSum, wallet, session and the translated key, and returns
        /// PaymentHoldResult. It returns null with a warning when no handler matches.
        /// </summary>
        public static PaymentHoldResult HoldPaymentExternal(string customerId, string orderId, string paymentSystemKey, string walletId, int paymentSum, string userSession)
        {
            paymentSystemKey = GetExternalServiceName(paymentSystemKey);
            var loyaltyPluginName = externalServices.ContainsKey(holdPaymentOperation) ? externalServices[holdPaymentOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (!string.IsNullOrWhiteSpace(loyaltyPluginName))
            {
                PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + holdPaymentOperation);
                try
                {
                    var connectionId = WebSocketServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (connectionId == null)
                    {
                        throw new JsonRpcException(JsonResponseError.ErrorCode.ERROR_AUTH_ERROR, "Unauthorized", data: "Authorize first!");
                    }
                    var data = new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                        {
                            { "customerId", customerId },
                            { "orderId", orderId },
                            { "paymentSum", paymentSum },
                            { "walletId", walletId },
                            { "userSession", userSession },
                            { "paymentSystemKey", paymentSystemKey },
                        },
                    };
                    var request = Helper.RequestToByteArray(data);
                    var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(paymentSystemKey), loyaltyPluginName, holdPaymentOperation, request);

                    var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                    if (!response.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + holdPaymentOperation + " \n" + response.Exception.Message);
                        throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + holdPaymentOperation, response.Exception);
                    }
                    var holdPaymentResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentHoldResult>(Newtonsoft.Json.JsonConvert.SerializeObject(response.Params));
                    return holdPaymentResponse;
                }
                catch (JsonRpcException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + holdPaymentOperation, e);
                    // Unlike IdentifyGuestExternal, the whole caught exception object is passed as
                    // the data of the JsonRpcException.
                    throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + holdPaymentOperation, e);
                }
            }
            PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + holdPaymentOperation + " function.");
            return null;
        }

        /// <summary>
        /// Notifies the payment plugin that an order was replaced by a new one and returns Params
        /// read as T. Once the handler has been found, every failure ends as default(T), which is
        /// null for a reference type. That covers an unauthorized connection, a plugin failure and
        /// any exception, including JsonRpcException. Nothing is thrown to the caller from that
        /// point on.
        /// </summary>
        public static T OrderChangedExternal<T>(string orderId, string newOrderId, string paymentSystemKey, string userSession)
        {
            // The key is passed by reference, so GuestService.CheckPaymentSystemKey can replace it
            // before it is translated and matched.
            GuestService.CheckPaymentSystemKey(ref paymentSystemKey);
            paymentSystemKey = GetExternalServiceName(paymentSystemKey);

            var loyaltyPluginName = externalServices.ContainsKey(orderChangedOperation) ? externalServices[orderChangedOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (!string.IsNullOrWhiteSpace(loyaltyPluginName))
            {
                PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + orderChangedOperation);
                try
                {
                    var connectionId = WebSocketServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (connectionId == null)
                    {
                        throw new JsonRpcException(JsonResponseError.ErrorCode.ERROR_AUTH_ERROR, "Unauthorized", data: "Authorize first!");
                    }

                    var data = new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                        {
                            { "orderId", orderId },
                            { "newOrderId", newOrderId },
                            { "userSession", userSession },
                            { "paymentSystemKey", paymentSystemKey },
                        },
                    };
                    var request = Helper.RequestToByteArray(data);
                    var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(paymentSystemKey), loyaltyPluginName, orderChangedOperation, request);

                    var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));

                    if (!response.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + orderChangedOperation + " \n" + response.Exception.Message);
                        return default(T);
                    }
                    var holdPaymentResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PaymentHoldResult>(Newtonsoft.Json.JsonConvert.SerializeObject(response.Params));

                    // The returned T is parsed from the text that Params.ToString() produces.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Params.ToString());
                }
                catch (JsonRpcException e)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + holdPaymentOperation, e);
                    return default(T);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + holdPaymentOperation, e);
                    return default(T);
                }
            }
            PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + orderChangedOperation + " function.");
            return default(T);
        }

        /// <summary>
        /// Cancels a hold by handing the stored hold response string back to the plugin for the
        /// key, and returns "OK" on success. Unlike the hold calls, an unknown key throws. Passing
        /// isRPCRequest as false skips the connection check, for callers running outside a JSON-RPC
        /// request.
        /// </summary>
        public static string CancelPaymentExternal(string paymentSystemKey, string holdPaymentResponse, bool isRPCRequest = true)
        {
            paymentSystemKey = GetExternalServiceName(paymentSystemKey);
            string loyaltyPluginName = null;
            loyaltyPluginName = externalServices.ContainsKey(cancelPaymentOperation) ? externalServices[cancelPaymentOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (string.IsNullOrWhiteSpace(loyaltyPluginName))
            {
                PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + cancelPaymentOperation + " function.");
                throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Could not cancel external payment", "No external payment system with key " + paymentSystemKey + " found");
            }
            PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + cancelPaymentOperation);
            try
            {
                if (isRPCRequest)
                {
                    var connectionId = WebSocketServer.CheckAuthorization((Guid)JsonRpcContext.Current().Value);
                    if (connectionId == null)
                    {
                        throw new JsonRpcException(JsonResponseError.ErrorCode.ERROR_AUTH_ERROR, "Unauthorized", data: "Authorize first!");
                    }
                }

                var data = new RpcRequest
                {
                    Params = new Dictionary<string, object>
                    {
                        { "holdPaymentResponse", holdPaymentResponse },
                    },
                };
                var request = Helper.RequestToByteArray(data);
                var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(paymentSystemKey), loyaltyPluginName, cancelPaymentOperation, request);

                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                if (!response.Success)
                {
                    PluginContext.Log.Error($"Couldn`t call external operation {loyaltyPluginName} {cancelPaymentOperation} \n{response.Exception}");
                    throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Could not cancel external payment", response.Exception.Message);
                }
                return "OK";
            }
            catch (JsonRpcException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Other exceptions are wrapped with the LoyaltyBRIRARIAError code and only their
                // message. Unlike most of the other calls, this method does not log them.
                throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Could not cancel external payment", e.Message);
            }
        }

        /// <summary>
        /// Asks the handler for the key to calculate an order, sending only its id and making no
        /// connection check, and maps Params to CalculateResult. It returns null with a warning
        /// when no handler matches, and throws a JsonRpcException on a plugin or transport failure.
        /// </summary>
        public static CalculateResult CalculateExternal(string paymentSystemKey, Guid orderId)
        {
            paymentSystemKey = GetExternalServiceName(paymentSystemKey);
            string loyaltyPluginName = null;
            loyaltyPluginName = externalServices.ContainsKey(calculateOperation) ? externalServices[calculateOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (string.IsNullOrWhiteSpace(loyaltyPluginName))
            {
                PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + calculateOperation + " function.");
                return null;
            }
            PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + calculateOperation);

            try
            {
                var data = new RpcRequest
                {
                    Params = new Dictionary<string, object>
                    {
                        { "orderId", orderId },
                    },
                };
                var request = Helper.RequestToByteArray(data);

                var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(paymentSystemKey), loyaltyPluginName, calculateOperation, request);
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                if (!response.Success)
                {
                    PluginContext.Log.Error("Error response of call external operation " + loyaltyPluginName + " " + calculateOperation + "+ \n" + response.Exception.Message);
                    throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + calculateOperation, response.Exception);
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<CalculateResult>(Newtonsoft.Json.JsonConvert.SerializeObject(response.Params));
            }
            catch (JsonRpcException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + calculateOperation, e);
                throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + checkinOperation, e);
            }
        }

        /// <summary>
        /// Check-in call that follows CalculateExternal's pattern. It sends the order and customer
        /// ids, the phone and the delivery flag with no connection check, and maps Params to
        /// CheckinResult, or returns null when no handler matches.
        /// </summary>
        public static CheckinResult CheckinExternal(string paymentSystemKey, Guid orderId, Guid customerId, string phone, bool isDeliveryOrder)
        {
            paymentSystemKey = GetExternalServiceName(paymentSystemKey);
            string loyaltyPluginName = null;
            loyaltyPluginName = externalServices.ContainsKey(checkinOperation) ? externalServices[checkinOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (string.IsNullOrWhiteSpace(loyaltyPluginName))
            {
                PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + checkinOperation + " function.");
                return null;
            }
            PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + checkinOperation);

            try
            {
                var data = new RpcRequest
                {
                    Params = new Dictionary<string, object>
                    {
                        { "orderId", orderId },
                        { "customerId", customerId },
                        { "phone", phone },
                        { "isDeliveryOrder", isDeliveryOrder },
                    },
                };
                var request = Helper.RequestToByteArray(data);

                var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(paymentSystemKey), loyaltyPluginName, checkinOperation, request);
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                if (!response.Success)
                {
                    PluginContext.Log.Error("Error response of call external operation " + loyaltyPluginName + " " + checkinOperation + " \n " + response.Exception.Message);
                    throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + checkinOperation, response.Exception);
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<CheckinResult>(Newtonsoft.Json.JsonConvert.SerializeObject(response.Params));
            }
            catch (JsonRpcException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + checkinOperation, e);
                throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + checkinOperation, e);
            }
        }

        /// <summary>
        /// Asks the handler to calculate and hold money for an order and maps Params to
        /// CalculateAndHoldResult. It returns null when no handler matches and throws a
        /// JsonRpcException on failure.
        /// </summary>
        public static CalculateAndHoldResult CalculateAndHoldExternal(string paymentSystemKey, Guid orderId, string holdTransactionId = null, int? maxSum = null)
        {
            paymentSystemKey = GetExternalServiceName(paymentSystemKey);
            string loyaltyPluginName = null;
            loyaltyPluginName = externalServices.ContainsKey(calculateAndHoldMoneyOperation) ? externalServices[calculateAndHoldMoneyOperation].FirstOrDefault(h => h.Equals(paymentSystemKey, StringComparison.OrdinalIgnoreCase)) : null;

            if (string.IsNullOrWhiteSpace(loyaltyPluginName))
            {
                PluginContext.Log.Warn("No handler with key " + paymentSystemKey + " found for " + calculateAndHoldMoneyOperation + " function.");
                return null;
            }
            PluginContext.Log.Info("Calling " + loyaltyPluginName + " for " + calculateAndHoldMoneyOperation);

            try
            {
                // holdTransactionId and maxSum are always put into Params, with null values when
                // the caller leaves them out.
                var data = new RpcRequest
                {
                    Params = new Dictionary<string, object>
                    {
                        { "orderId", orderId },
                        { "holdTransactionId", holdTransactionId},
                        { "maxSum", maxSum},
                    },
                };
                var request = Helper.RequestToByteArray(data);

                var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(paymentSystemKey), loyaltyPluginName, calculateAndHoldMoneyOperation, request);
                var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                if (!response.Success)
                {
                    PluginContext.Log.Error("Error response of call external operation " + loyaltyPluginName + " " + calculateAndHoldMoneyOperation + "\n " + response.Exception.Message);
                    throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + calculateAndHoldMoneyOperation, response.Exception);
                }
                return Newtonsoft.Json.JsonConvert.DeserializeObject<CalculateAndHoldResult>(Newtonsoft.Json.JsonConvert.SerializeObject(response.Params));
            }
            catch (JsonRpcException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Couldn`t call external operation " + loyaltyPluginName + " " + calculateAndHoldMoneyOperation, e);
                throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + loyaltyPluginName + " " + calculateAndHoldMoneyOperation, e);
            }
        }

        /// <summary>
        /// Collects the raw Params of each plugin registered for the print-info operation, in
        /// registration order. It returns an empty list when none is registered. The first failing
        /// plugin aborts the loop with a JsonRpcException, so the results already gathered from
        /// earlier plugins are not returned.
        /// </summary>
        public static List<object> GetAdditionalPrintInfo(Guid orderId)
        {
            var result = new List<object>();
            // Falls back to an empty list, so an unregistered operation means no calls instead of
            // a KeyNotFoundException.
            var addPrintListOperation = externalServices.ContainsKey(additionallPrintOperation) ? externalServices[additionallPrintOperation] : new List<string>();
            foreach (var p in addPrintListOperation)
            {
                PluginContext.Log.Info("Calling " + p + " for " + additionallPrintOperation);
                try
                {
                    var data = new RpcRequest
                    {
                        Params = new Dictionary<string, object>
                            {
                                { "orderId", orderId }
                            },
                    };
                    var request = Helper.RequestToByteArray(data);
                    // Each plugin's own registered name serves both to look up its module id and
                    // as the call target, so here the id lookup matches exactly.
                    var responseBytes = PluginContext.Operations.CallExternalOperation(GetExternalServiceId(p), p, additionallPrintOperation, request);

                    var response = Newtonsoft.Json.JsonConvert.DeserializeObject<ExternalPluginResponse>(Encoding.UTF8.GetString(responseBytes));
                    if (!response.Success)
                    {
                        PluginContext.Log.Error("Couldn`t call external operation " + p + " " + additionallPrintOperation + " \n" + response.Exception.Message);
                        throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + p + " " + additionallPrintOperation, response.Exception);
                    }
                    // Params is added as Json.NET produced it, without mapping to a typed result.
                    result.Add(response.Params);
                }
                catch (JsonRpcException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error("Couldn`t call external operation " + p + " " + additionallPrintOperation, e);
                    throw new JsonRpcException((int)WelveroRmsErrorCode.LoyaltyBRIRARIAError, "Couldn`t call external operation " + p + " " + additionallPrintOperation, e);
                }
            }
            return result;
        }
    }
}
