/*
 * Exposes the kiosk's loyalty and payment operations as JSON-RPC methods. Each handler wraps its
 * body in ExceptionHandler.ExecuteWithExceptionHandling, checks that
 * FenvoDexPlugin.ExternalOperationsKioskService reports the matching Has* capability, and then
 * forwards a request built from its arguments. All handlers share per-session state in
 * OrderService.UserSessionDictionary, which maps the session string to a dictionary. That
 * dictionary holds the orderId and cached results under keys such as identifyGuest, gifts,
 * holdAuth_<key> and holdPayment_<key>. A payment usually runs as loyaltyIdentify, then holdAuth
 * (which needs the cached identification unless the key contains SBP), then holdPayment, and
 * cancelPayment if the hold must be released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AustinHarris.JsonRpc;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.KioskData.DTOs;
using Get.KioskData.DTOs.RegisterGuestExternal;
using ObriRel.Front.Kiosk.ApiClient;
using ObriRel.Front.Kiosk.DTOs;
using ObriRel.Front.Kiosk.DTOs.Menu;
using ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    /// JSON-RPC handler class whose methods read and rewrite the shared session dictionary. Calls
    /// for the same session therefore depend on each other's cached entries, not only on their own
    /// arguments.
    /// </summary>
    public class GuestService : JsonRpcService
    {
        /// <summary>
        /// Alias a client may send as paymentSystemKey. CheckPaymentSystemKey swaps it for the
        /// configured loyalty provider's name.
        /// </summary>
        private const string Loyalty = "loyalty";

        /// <summary>
        /// Parses by member name with ignoreCase true, so "abc" and "ABC" resolve to the same
        /// member. An unknown name makes Enum.Parse throw, and that exception goes through the
        /// caller's exception handler.
        /// </summary>
        private TEnum GetEnumFromString<TEnum>(string enumString) where TEnum : struct
        {
            return (TEnum)Enum.Parse(typeof(TEnum), enumString, true);
        }

        #region Обработчики JsonRpc

        /// <summary>
        /// Asks the loyalty provider whether a guest exists for the identifier. The order id is
        /// optional and falls back to Guid.Empty.
        /// </summary>
        [JsonRpcMethod("loyaltyCheck")]
        public LoyaltyCheckGuestResponse CheckGuest(string loyaltyProvider, string identifierType, string identifier, string userSession)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                // Guid.Empty is the value sent when the session is unknown or has no orderId entry
                // yet, for example before any order was created.
                var orderId = Guid.Empty;
                Dictionary<string, object> userSessionInfo;
                if (OrderService.UserSessionDictionary.TryGetValue(userSession, out userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                {
                    // The stored value is turned into a string and parsed, so it must be a valid
                    // GUID text or Guid.Parse throws.
                    orderId = Guid.Parse(orderIdObj.ToString());
                }

                // The kiosk's default phone is rejected before any external call. Lookups are only
                // made for real guest identifiers.
                if (identifier == FenvoDexPlugin.DefaultUserPhone)
                {
                    throw new JsonRpcException(2041, "It is impossible to check guest with a default phone\"" + identifier + "\".", null);
                }

                // Both a registered check-guest operation and a non-empty provider name are
                // required. Otherwise the same error code as the default-phone case is thrown with
                // a different message.
                if (FenvoDexPlugin.ExternalOperationsKioskService.HasCheckGuest && !string.IsNullOrEmpty(loyaltyProvider))
                {
                    var request = new LoyaltyCheckGuestRequest(GetEnumFromString<IdentifierType>(identifierType), identifier, orderId);

                    return FenvoDexPlugin.ExternalOperationsKioskService.CheckGuestExternal(loyaltyProvider, request);
                }
                else
                {
                    throw new JsonRpcException(2041, $"Check guest failed by identifier {identifier} in loyalty provider {loyaltyProvider}.", null);
                }
            }, "CheckGuest");
        }

        /// <summary>
        /// Registers a new guest with the provider and returns the Status string from the
        /// provider's reply.
        /// </summary>
        [JsonRpcMethod("loyaltyRegister")]
        public string RegisterGuest(string userSession, string loyaltyProvider, string identifierType, string identifier, GuestInfo info)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                var orderId = Guid.Empty;
                Dictionary<string, object> userSessionInfo;
                if (OrderService.UserSessionDictionary.TryGetValue(userSession, out userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                {
                    orderId = Guid.Parse(orderIdObj.ToString());
                }

                if (identifier == FenvoDexPlugin.DefaultUserPhone)
                {
                    throw new JsonRpcException(2141, "It is impossible to register guest with a default phone\"" + identifier + "\".", null);
                }

                // GuestName is validated here, after the default-phone check, so a request that
                // fails both reports the phone error (2141) first.
                if (string.IsNullOrEmpty(info.GuestName))
                {
                    throw new JsonRpcException(2111, "Parameter GuestName can't be null or empty string\"" + identifier + "\".", null);
                }

                if (FenvoDexPlugin.ExternalOperationsKioskService.HasRegisterGuest && !string.IsNullOrEmpty(loyaltyProvider))
                {
                    var request = new LoyaltyRegisterGuestRequest(identifier, info.GuestName, GetEnumFromString<IdentifierType>(identifierType), orderId);

                    // The external result is cast to StatusResponse only to read its Status text,
                    // which becomes the JSON-RPC result.
                    return ((StatusResponse)FenvoDexPlugin.ExternalOperationsKioskService.RegisterGuestExternal(loyaltyProvider, request)).Status;
                }
                else
                {
                    throw new JsonRpcException(2141, $"Register guest failed by identifier {identifier} in loyalty provider {loyaltyProvider}.", null);
                }
            }, "RegisterGuest");
        }

        /// <summary>
        /// Asks the provider to send a verification code for targetAction. Here the order id is
        /// kept as text and converted only when the request is built.
        /// </summary>
        [JsonRpcMethod("loyaltyRequestCode")]
        public LoyaltyRequestCodeResponse RequestCode(string userSession, string loyaltyProvider, string identifierType, string identifier, string targetAction)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                var orderId = "";
                Dictionary<string, object> userSessionInfo;
                if (OrderService.UserSessionDictionary.TryGetValue(userSession, out userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                {
                    orderId = orderIdObj.ToString();
                }

                if (identifier == FenvoDexPlugin.DefaultUserPhone)
                {
                    throw new JsonRpcException(2341, "It is impossible to send verification code to guest with a default phone\"" + identifier + "\".", null);
                }

                if (FenvoDexPlugin.ExternalOperationsKioskService.HasRequestCode && !string.IsNullOrEmpty(loyaltyProvider))
                {
                    // An empty order string becomes Guid.Empty; any other value must parse as a
                    // GUID. The provider name is passed both inside the request and as the routing
                    // argument.
                    var request = new LoyaltyRequestCodeRequest(
                        string.IsNullOrEmpty(orderId) ? Guid.Empty : Guid.Parse(orderId),
                        loyaltyProvider,
                        EnumHelper.GetEnumFromString<IdentifierType>(identifierType),
                        identifier,
                        EnumHelper.GetEnumFromString<TargetAction>(targetAction));

                    return FenvoDexPlugin.ExternalOperationsKioskService.RequestCodeExternal(loyaltyProvider, request);
                }

                // Reached only when the request-code capability is missing or the provider name is
                // empty.
                throw new JsonRpcException(2341, "Internal error while trying to send verify code.", null);
            }, "RequestCode");
        }

        /// <summary>
        /// Checks the verification code the guest entered and returns the provider's status text.
        /// The order id falls back to Guid.Empty the same way as in RequestCode.
        /// </summary>
        [JsonRpcMethod("loyaltyVerifyCode")]
        public string ConfirmVerifyGuest(string userSession, string loyaltyProvider, string identifierType, string identifier, string verificationCode)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                var orderId = "";
                Dictionary<string, object> userSessionInfo;
                if (OrderService.UserSessionDictionary.TryGetValue(userSession, out userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                {
                    orderId = orderIdObj.ToString();
                }

                if (identifier == FenvoDexPlugin.DefaultUserPhone)
                {
                    throw new JsonRpcException(2341, "It is impossible to verify the verification code to guest with a default phone\"" + identifier + "\".", null);
                }

                if (FenvoDexPlugin.ExternalOperationsKioskService.HasVerifyCode && !string.IsNullOrEmpty(loyaltyProvider))
                {
                    var request = new LoyaltyVerifyCodeRequest(string.IsNullOrEmpty(orderId) ? Guid.Empty : Guid.Parse(orderId), identifier, verificationCode);

                    return ((StatusResponse)FenvoDexPlugin.ExternalOperationsKioskService.VerifyCodeExternal(loyaltyProvider, request)).Status;
                }

                throw new JsonRpcException(2341, "Internal error when trying to verify the verification code.", null);
            }, "ConfirmVerifyGuest");
        }

        /// <summary>
        /// Identifies a guest for the session's order and caches the result. This cached entry is
        /// what HoldAuth later requires for non-SBP keys.
        /// </summary>
        [JsonRpcMethod("loyaltyIdentify")]
        public LoyaltyIdentifyGuestResponse Identify(string loyaltyProvider, string identifier, string identifierType, string userSession)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                // The default-phone check comes before the capability check, so it applies even
                // when identification is not configured.
                if (identifier == FenvoDexPlugin.DefaultUserPhone)
                {
                    throw new JsonRpcException(3001, "It is impossible to authorize a default user into an order \"" + identifier + "\".", null);
                }

                if (FenvoDexPlugin.ExternalOperationsKioskService.HasIdentifyGuest && !string.IsNullOrEmpty(loyaltyProvider))
                {
                    var orderId = "";
                    Dictionary<string, object> userSessionInfo;
                    if (OrderService.UserSessionDictionary.TryGetValue(userSession, out userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                    {
                        orderId = orderIdObj.ToString();
                    }

                    var request = new LoyaltyIdentifyGuestRequest(identifier, EnumHelper.GetEnumFromString<IdentifierType>(identifierType), string.IsNullOrEmpty(orderId) ? Guid.Empty : Guid.Parse(orderId));

                    var response = FenvoDexPlugin.ExternalOperationsKioskService.IdentifyGuestExternal(loyaltyProvider, request);
                    // A null reply is treated as "guest not found", with the same code and message
                    // as the unsupported-provider branch.
                    if (response == null)
                    {
                        throw new JsonRpcException(3001, $"Guest with identifier {identifier} not found.", null);
                    }

                    // The provider name is stamped onto the response before caching. The
                    // serialized identifyGuest entry therefore records which provider identified
                    // the guest.
                    response.LoyaltyProvider = loyaltyProvider;
                    // Besides caching, this drops the earlier hold auth for this provider and
                    // cancels any hold payment under it. A newly identified guest never inherits
                    // the previous guest's holds.
                    CheckAndAddIdentifyToCache(response, userSession, loyaltyProvider);

                    return response;
                }
                else
                {
                    throw new JsonRpcException(3001, $"Guest with identifier {identifier} not found.", null);
                }
            }, "Identify");
        }

        /// <summary>
        /// Logs the guest out of the loyalty provider for the session's order and returns the
        /// provider's status text.
        /// </summary>
        [JsonRpcMethod("loyaltyLogout")]
        public string CheckoutGuest(string userSession, string loyaltyProvider)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                if (FenvoDexPlugin.ExternalOperationsKioskService.HasCheckoutGuest && !string.IsNullOrEmpty(loyaltyProvider))
                {
                    var orderId = "";
                    Dictionary<string, object> userSessionInfo;
                    if (OrderService.UserSessionDictionary.TryGetValue(userSession, out userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                    {
                        orderId = orderIdObj.ToString();
                    }

                    // Unlike the other handlers, this has no Guid.Empty fallback, so the session
                    // must already hold an orderId for Guid.Parse to succeed.
                    var request = new LoyaltyCheckOutRequest(Guid.Parse(orderId));
                    var status = FenvoDexPlugin.ExternalOperationsKioskService.CheckoutGuestExternal(loyaltyProvider, request);

                    return ((StatusResponse)status).Status;
                }

                throw new JsonRpcException(2041, $"Could find external operation logoutGuest for loyalty provider {loyaltyProvider}", null);
            }, "CheckoutGuest");
        }

        /// <summary>
        /// Applies a coupon to the session's order through the provider configured in the plugin.
        /// The type argument is not used in building the request.
        /// </summary>
        [JsonRpcMethod("addCoupon")]
        public LoyaltyAddCouponResponse AddCoupon(string type, string value, string userSession)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                // A provider type of None means no loyalty integration is set up, so the call
                // stops before any external request.
                if (FenvoDexPlugin.LoyaltyProvider == LoyaltyProviderType.None)
                {
                    throw new JsonRpcException(3001, $"LoyaltyProvider not configured in the plugin.", null);
                }

                if (!FenvoDexPlugin.ExternalOperationsKioskService.HasAddCoupon)
                {
                    throw new JsonRpcException(3001, "Add coupon operation failed.", null);
                }
                var orderId = Guid.Empty;
                Dictionary<string, object> userSessionInfo;
                if (OrderService.UserSessionDictionary.TryGetValue(userSession, out userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                {
                    orderId = Guid.Parse(orderIdObj.ToString());
                }

                // The provider name comes from plugin configuration via ToString, not from the
                // client, and only the coupon value is sent.
                var result = FenvoDexPlugin.ExternalOperationsKioskService.AddCouponExternal(FenvoDexPlugin.LoyaltyProvider.ToString(), new LoyaltyAddCouponRequest(orderId, value));

                if (result == null)
                {
                    throw new JsonRpcException(3001, "Cannot add coupon to order.", null);
                }

                // When the coupon yields gifts, CheckGifts refreshes the session's gifts entry. It
                // may also remove gifts from result.Gifts itself, so the returned response
                // reflects that filtering.
                if (result.Gifts != null)
                {
                    CheckGifts(userSessionInfo, result.Gifts, result.AdditionalInfo);
                }

                return result;
            }, "AddCoupon");
        }

        /// <summary>
        /// Places a payment hold of paymentSum for the guest on the given payment system. The
        /// hold's transaction data is kept in the session so CancelPayment can release it later.
        /// </summary>
        [JsonRpcMethod("holdPayment")]
        public LoyaltyHoldPaymentResponse HoldPayment(string customerId, int paymentSum, string paymentSystemKey, string userSession, string walletId)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                // The client-facing key is kept because CheckPaymentSystemKey may rewrite
                // "loyalty" to the provider name. The response must echo the key the client sent.
                var oldPaymentSystemKey = paymentSystemKey;
                CheckPaymentSystemKey(ref paymentSystemKey);

                // Zero and negative sums are refused before any external call; for example,
                // paymentSum = 0 fails here.
                if (paymentSum <= 0 )
                {
                    throw new JsonRpcException(3001, $"Hold payment for guest {customerId} at {paymentSystemKey} failed. Payment sum must be greater than 0.", null);
                }

                if (!FenvoDexPlugin.ExternalOperationsKioskService.HasHoldPayment)
                {
                    throw new JsonRpcException(3001, $"Hold payment for guest {customerId} at {paymentSystemKey} failed.", null);
                }

                var orderId = Guid.Empty;
                Dictionary<string, object> userSessionInfo;
                if (OrderService.UserSessionDictionary.TryGetValue(userSession, out userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                {
                    orderId = Guid.Parse(orderIdObj.ToString());
                }

                // userSession goes into the request as a Guid, so this handler requires the
                // session string to be GUID text.
                var request = new LoyaltyHoldPaymentRequest(customerId, orderId, paymentSum, walletId, Guid.Parse(userSession), paymentSystemKey);
                var response = FenvoDexPlugin.ExternalOperationsKioskService.HoldPaymentExternal(paymentSystemKey, request);

                if (response is null)
                {
                    throw new JsonRpcException(3001, $"Hold payment for guest {customerId} at {paymentSystemKey} failed.", null);
                }

                response.PaymentSystemKey = oldPaymentSystemKey;

                // This runs after the new hold succeeded. It cancels the earlier hold for this key
                // using the id stored at that time, and it frees the holdPayment_ key, since
                // Dictionary.Add below throws on a duplicate key.
                TryRemoveOldHoldPayment(paymentSystemKey, userSession);

                var additionalInfoString = "";
                // AdditionalInfo is kept as the hold's transaction data. CancelPayment later sends
                // this string as the payment id.
                additionalInfoString = response.AdditionalInfo.ToString();

                // Cleared so the transaction data stays in the session and is not returned to the
                // client.
                response.AdditionalInfo = null;

                // The key uses the resolved name, so "loyalty" is stored as holdPayment_<provider
                // name>. CancelPayment resolves the alias the same way before looking it up.
                userSessionInfo.Add($"holdPayment_{paymentSystemKey}", additionalInfoString);
                PluginContext.Log.Info($"[holdPayment] userSessionInfo: {JsonConvert.SerializeObject(userSessionInfo)}");
                response.PaymentSystemKey = oldPaymentSystemKey;
                return response;
            }, "HoldPayment");
        }

        /// <summary>
        /// Authorizes the guest on a payment system, for example with card id and password, and
        /// returns the spendable points and limits. The result is cached under
        /// holdAuth_&lt;key&gt;.
        /// </summary>
        [JsonRpcMethod("holdAuth")]
        public LoyaltyHoldAuthResponse HoldAuth(string extPaymentId, string extPaymentPass, string paymentSystemKey, string userSession)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                var oldPaymentsystemKey = paymentSystemKey;
                CheckPaymentSystemKey(ref paymentSystemKey);

                if (!OrderService.UserSessionDictionary.TryGetValue(userSession, out var userSessionInfo))
                {
                    throw new JsonRpcException(3001, $"Hold auth at {paymentSystemKey} failed.", null);
                }

                // Keys containing "SBP" are exempt. Every other key needs the identifyGuest entry,
                // because the branches below read the guest's wallet from it.
                if (!userSessionInfo.ContainsKey("identifyGuest") && !paymentSystemKey.Contains("SBP"))
                {
                    throw new JsonRpcException(3001, $"Hold auth at {paymentSystemKey} failed. First you need to send a identifyGuest request.", null);
                }

                if (!userSessionInfo.ContainsKey("orderId"))
                {
                    throw new JsonRpcException(3001, $"Hold auth at {paymentSystemKey} failed. No order in session.", null);
                }

                if (!FenvoDexPlugin.ExternalOperationsKioskService.HasHoldAuth)
                {
                    throw new JsonRpcException(3001, $"Hold auth at '{paymentSystemKey}' failed.", null);
                }

                // Safe to index here because the orderId key was checked above.
                var orderId = Guid.Parse(userSessionInfo["orderId"].ToString());

                var response = FenvoDexPlugin.ExternalOperationsKioskService.HoldAuthExternal(paymentSystemKey, new LoyaltyHoldAuthRequest(extPaymentId, extPaymentPass, paymentSystemKey, orderId));

                if (response is null)
                {
                    throw new JsonRpcException(3001, $"Hold auth at '{paymentSystemKey}' failed.", null);
                }

                response.PaymentSystemKey = oldPaymentsystemKey;

                // This branch applies to non-SBP keys when the configured provider is that
                // specific type and the session carries isNeedRecreate. It logs a warning and, if
                // the cached guest has a wallet, sets MaxSum to 0 so no points can be spent.
                if (!paymentSystemKey.Contains("SBP") && FenvoDexPlugin.LoyaltyProvider == LoyaltyProviderType.IikoCard && userSessionInfo.ContainsKey("isNeedRecreate"))
                {
                    PluginContext.Log.Warn($"Unsupported iikoCard for delivery orders with enabled 'CreateDeliveryOrderAfterPayment' settings");
                    var guestIdentifyResult = JsonConvert.DeserializeObject<GuestIdentificationResult>(userSessionInfo["identifyGuest"].ToString());
                    if (guestIdentifyResult.Wallet != null)
                    {
                        response.MaxSum = 0;
                    }
                }
                else if (!paymentSystemKey.Contains("SBP"))
                {
                    // Filled in when either figure is zero. Example: Points 0, PointsEquiv 150 and
                    // a cached wallet Balance of 200 set both to 200. SBP keys skip this
                    // adjustment entirely.
                    if (response.Points == 0 || response.PointsEquiv == 0)
                    {
                        var guestIdentifyResult = JsonConvert.DeserializeObject<GuestIdentificationResult>(userSessionInfo["identifyGuest"].ToString());
                        if (guestIdentifyResult.Wallet != null)
                        {
                            response.Points = guestIdentifyResult.Wallet.Balance;
                            response.PointsEquiv = guestIdentifyResult.Wallet.Balance;
                        }
                    }
                }

                // A new auth replaces the old one and also cancels any hold payment made under the
                // previous auth for this key. This also keeps the Add below from hitting a
                // duplicate key.
                TryRemoveOldHoldAuthAndPayment(paymentSystemKey, userSession);

                userSessionInfo.Add($"holdAuth_{paymentSystemKey}", JsonConvert.SerializeObject(response));

                return response;
            }, "HoldAuth");
        }

        /// <summary>
        /// Releases a hold on the payment system and returns the provider's status text.
        /// HoldPayment and CheckAndAddIdentifyToCache also reach it through
        /// TryRemoveOldHoldPayment.
        /// </summary>
        [JsonRpcMethod("cancelPayment")]
        public string CancelPayment(string paymentSystemKey, string userSession)
        {
            return ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                CheckPaymentSystemKey(ref paymentSystemKey);

                if (!FenvoDexPlugin.ExternalOperationsKioskService.HasCancelPayment)
                {
                    throw new JsonRpcException(3001, $"Cancel payment at {paymentSystemKey} failed.", null);
                }

                if (!OrderService.UserSessionDictionary.TryGetValue(userSession, out var userSessionInfo))
                {
                    throw new JsonRpcException(3001, $"Failed to cancel payment via {paymentSystemKey} - no sessionInfo.", null);
                }

                // The transaction id is taken from holdPayment_<key> first and from
                // orderChanged_<key> only when no hold entry exists. If neither exists, there is
                // nothing to cancel.
                if (!userSessionInfo.TryGetValue($"holdPayment_{paymentSystemKey}", out var paymentId) && !userSessionInfo.TryGetValue($"orderChanged_{paymentSystemKey}", out paymentId))
                {
                    throw new JsonRpcException(3001, $"Failed to cancel payment via {paymentSystemKey} - no transaction.", null);
                }

                // Indexed directly, so the session must contain orderId when a transaction entry
                // is present.
                var orderId = Guid.Parse(userSessionInfo["orderId"].ToString());

                var response = FenvoDexPlugin.ExternalOperationsKioskService.CancelPaymentExternal(paymentSystemKey, new LoyaltyCancelPaymentRequest(orderId, paymentId.ToString()));

                // cancelPayment is false because the external cancel has just happened. Passing
                // true would call CancelPayment again from inside itself. Only the holdPayment_
                // entry is removed; an orderChanged_ entry stays.
                TryRemoveOldHoldPayment(paymentSystemKey, userSession, false);

                return response.Status;
            }, "CancelPayment");
        }

        /// <summary>
        /// Registers an SMS notice for when the session's order is ready and returns true on
        /// success. Every failure path throws.
        /// </summary>
        [JsonRpcMethod("notifyOnReady")]
        public bool NotifyOnReady(string notifyId, string notifyMethod, string userSession)
            => ExceptionHandler.ExecuteWithExceptionHandling(() =>
            {
                var orderIdValue = string.Empty;
                var updateOrderIdValue = string.Empty;
                if (OrderService.UserSessionDictionary.TryGetValue(userSession, out var userSessionInfo)
                    && userSessionInfo.TryGetValue("orderId", out var orderIdObj))
                {
                    // For delivery orders the notice is tied to DeliveryId; for other orders it
                    // uses the order's own id text.
                    if (PluginContext.Operations.GetOrderById(Guid.Parse(orderIdObj.ToString())) is IDeliveryOrder deliveryOrder)
                    {
                        updateOrderIdValue = deliveryOrder.DeliveryId.ToString();
                    }
                    else
                    {
                        updateOrderIdValue = orderIdObj.ToString();
                    }
                }

                // An empty value means the session is unknown or has no orderId, so nothing can be
                // registered.
                if (!string.IsNullOrEmpty(updateOrderIdValue))
                {
                    orderIdValue = updateOrderIdValue;
                    // notifyMethod is lower-cased, so "SMS" and "sms" both select the only
                    // supported method; every other value fails with 4101.
                    switch (notifyMethod.ToLower())
                    {
                        case "sms":
                            // A blank notifyId throws 4102 inside IsPhoneNumber, and a
                            // non-matching one throws 4102 here with the "Invalid" message.
                            if (IsPhoneNumber(notifyId, notifyMethod))
                            {
                                if (RestApi.NotifyOnReadyRequest(notifyId, orderIdValue))
                                    return true;
                                else
                                    throw new JsonRpcException(4110,
                                        "Error while registering notification", null);
                            }
                            else
                            {
                                throw new JsonRpcException(4102,
                                    "Invalid notifyId for notifyMethod " + notifyMethod + ": " + notifyId, null);
                            }
                        default:
                            throw new JsonRpcException(4101,
                                "Unknown notifyMethod: " + notifyMethod, null);
                    }
                }
                else
                {
                    throw new JsonRpcException(4110,
                        "EMPTY GUID ORDER - Error while registering notification", null);
                }
            }, "NotifyOnReady");

        /// <summary>
        /// Maps the literal "loyalty" (ordinal, case-sensitive comparison) to the configured
        /// provider's name. Example: "loyalty" becomes the provider enum's name, while "Loyalty"
        /// and any other key pass through unchanged.
        /// </summary>
        public static void CheckPaymentSystemKey(ref string paymentSystemKey)
        {
            paymentSystemKey = paymentSystemKey.Equals(Loyalty) ? FenvoDexPlugin.LoyaltyProvider.ToString() : paymentSystemKey;
        }

        #endregion Обработчики JsonRpc

        #region Вспомогательные методы

        /// <summary>
        /// Stores the identification result as the session's identifyGuest entry, creating the
        /// session dictionary when the session is not yet known.
        /// </summary>
        private void CheckAndAddIdentifyToCache(LoyaltyIdentifyGuestResponse identifyGuestResponse, string userSession, string loyaltyProvider)
        {
            if (!OrderService.UserSessionDictionary.TryGetValue(userSession, out var userSessionInfo))
            {
                userSessionInfo = new Dictionary<string, object>();
                OrderService.UserSessionDictionary.Add(userSession, userSessionInfo);
            }

            // The old entry is removed first so the Add below does not throw on a duplicate key.
            if (userSessionInfo.ContainsKey("identifyGuest"))
            {
                userSessionInfo.Remove("identifyGuest");
            }

            if (identifyGuestResponse.Gifts != null)
            {
                CheckGifts(userSessionInfo, identifyGuestResponse.Gifts, identifyGuestResponse.AdditionalInfo);
            }

            userSessionInfo.Add("identifyGuest", JsonConvert.SerializeObject(identifyGuestResponse));

            // Clears holds for the provider name as the client supplied it; this name is not
            // passed through CheckPaymentSystemKey. Any hold payment under that name is also
            // cancelled externally.
            TryRemoveOldHoldAuthAndPayment(loyaltyProvider, userSession);
        }

        /// <summary>
        /// Rewrites the session's gifts entry. Along the way it drops every gift whose product is
        /// missing from the cached menu and reports each drop.
        /// </summary>
        private void CheckGifts(Dictionary<string, object> userSessionInfo, List<KioskGift> gifts, List<AdditionalInfoViewModel> additionalInfo)
        {
            if (userSessionInfo.ContainsKey("gifts"))
            {
                userSessionInfo.Remove("gifts");
            }

            // Taken once before the loop and used to resolve names for gifts that the cached menu
            // lacks.
            var products = PluginContext.Operations.GetAllProducts();

            // ToArray iterates over a snapshot, because gifts.RemoveAll inside the loop changes
            // the list; iterating the live list would throw. Gifts already flagged IsSendedToKiosk
            // are never checked.
            foreach (var gift in gifts.Where(x => !x.IsSendedToKiosk).ToArray())
            {
                // A gift counts as available when its ProductId appears among either the menu's
                // products or its dish packages.
                if (MenuLoader.CachedMenu.Products.All(x => x.Id != gift.ProductId) &&
                    MenuLoader.CachedMenu.DishPackages.All(x => x.Id != gift.ProductId))
                {
                    // First throws when the product is not among all products, so a gift must
                    // refer to an existing product.
                    var giftProduct = products.First(x => x.Id == gift.ProductId);

                    // Removal goes by ItemId on the caller's list, so the list in the provider's
                    // response loses these gifts as well.
                    gifts.RemoveAll(x => x.ItemId == gift.ItemId);

                    // The matching additional-info entry is found by comparing Data with the
                    // product id text. First throws if no entry carries that id.
                    var info = additionalInfo.First(x => x.Data == gift.ProductId.ToString());
                    var response = new AdditionalInfoResult
                    {
                        Header = info.Header,
                        DataType = AdditionalInfoDataType.Text,
                        Data = "",
                        Footer = string.Format(Resources.GiftFooterError, giftProduct?.Name)
                    };

                    PluginContext.Log.Warn(
                        $"Can’t add a gift - there is no dish in the current menu. Product \"{giftProduct?.Name}\" (\"{giftProduct?.Id}\")");
                    // Besides the log, an error message naming the product is raised through
                    // PluginContext.Operations.
                    PluginContext.Operations.AddErrorMessage("Can’t add a gift - there is no dish in the current menu.\n \"" +
                                                             giftProduct?.Name + "\"", "FenvoDex");
                }
            }

            // The session keeps only the gifts left after filtering, serialized as JSON.
            userSessionInfo.Add("gifts", JsonConvert.SerializeObject(gifts));
        }
        /// <summary>
        /// Removes the cached auth first and then the hold payment. Only the second step can
        /// trigger an external cancel.
        /// </summary>
        private void TryRemoveOldHoldAuthAndPayment(string paymentSystemKey, string userSession)
        {
            TryRemoveOldHoldAuth(userSession, paymentSystemKey);
            TryRemoveOldHoldPayment(paymentSystemKey, userSession);
        }

        /// <summary>
        /// For each key checked, an existing holdPayment_ entry is cancelled externally (when
        /// cancelPayment is true) and then removed from the session. A failed cancel is only
        /// logged, so the entry is still removed.
        /// </summary>
        private void TryRemoveOldHoldPayment(string paymentSystemKey, string userSession, bool cancelPayment = true)
        {
            OrderService.UserSessionDictionary.TryGetValue(userSession, out var userSessionInfo);
            var loyaltyProviders = new List<string>();

            // A blank key makes the method collect every session key that contains "holdPayment_".
            // Otherwise only the given key is checked.
            if (string.IsNullOrWhiteSpace(paymentSystemKey))
            {
                loyaltyProviders.AddRange(userSessionInfo.Keys.Where(x => x.Contains("holdPayment_")));
            }
            else
            {
                loyaltyProviders.Add(paymentSystemKey);
            }

            foreach (var loyaltyProvider in loyaltyProviders)
            {
                PluginContext.Log.Info($"Try removing old hold payment[{loyaltyProvider}]...");

                if (userSessionInfo.ContainsKey($"holdPayment_{loyaltyProvider}"))
                {
                    if (cancelPayment)
                    {
                        try
                        {
                            PluginContext.Log.Info($"Try cancel hold payment[{loyaltyProvider}]...");
                            // This calls back into CancelPayment, which removes the entry itself
                            // with cancelPayment false. The Remove below then finds nothing, and
                            // Dictionary.Remove simply returns false.
                            this.CancelPayment(loyaltyProvider, userSession);
                            PluginContext.Log.Info($"Hold payment[{loyaltyProvider}] canceled.");
                        }
                        catch (Exception e)
                        {
                            PluginContext.Log.Warn($"Cancel payment[{loyaltyProvider}] error: {e.Message}");
                        } 
                    }

                    userSessionInfo.Remove($"holdPayment_{loyaltyProvider}");
                    PluginContext.Log.Info($"Hold payment[{loyaltyProvider}] removed from session.");
                }
                else
                {
                    PluginContext.Log.Info($"The session has not been hold payment[{loyaltyProvider}] before.");
                }
            }
        }

        /// <summary>
        /// Removes the cached holdAuth_ entry for the key, or every key containing "holdAuth_" when
        /// the key is blank. Unlike hold payments, nothing is sent to the provider.
        /// </summary>
        private void TryRemoveOldHoldAuth(string userSession, string paymentSystemKey)
        {
            OrderService.UserSessionDictionary.TryGetValue(userSession, out var userSessionInfo);
            var loyaltyProviders = new List<string>();

            if (string.IsNullOrWhiteSpace(paymentSystemKey))
            {
                loyaltyProviders.AddRange(userSessionInfo.Keys.Where(x => x.Contains("holdAuth_")));
            }
            else
            {
                loyaltyProviders.Add(paymentSystemKey);
            }

            foreach (var loyaltyProvider in loyaltyProviders)
            {
                PluginContext.Log.Info($"Try removing old hold auth[{loyaltyProvider}]...");

                if (userSessionInfo.ContainsKey($"holdAuth_{loyaltyProvider}"))
                {
                    userSessionInfo.Remove($"holdAuth_{loyaltyProvider}");
                    PluginContext.Log.Info($"Hold auth[{loyaltyProvider}] removed from session.");
                }
                else
                {
                    PluginContext.Log.Info($"The session has not been hold auth[{loyaltyProvider}] before.");
                }
            }
        }

        /// <summary>
        /// Проверка на соответствие входного параметра номеру телефона
        /// </summary>
        /// <param name="number">Строка для проверки</param>
        /// <param name="notifyMethod">Метод на который выполняется проверка</param>
        /// <returns>Результат проверки</returns>
        private static bool IsPhoneNumber(string number, string notifyMethod)
        {
            // A blank value is not reported as false; it throws 4102 with a "Null notifyId"
            // message instead.
            if (!string.IsNullOrWhiteSpace(number))
            {
                // Accepts an optional leading plus followed by exactly 11 digits. For example,
                // "+12345678901" passes, while "1234567890" (ten digits) or any text with spaces
                // or dashes fails.
                return Regex.IsMatch(number, @"^[\+]?[0-9]{11}$");
            }

            throw new JsonRpcException(4102,
                "Null notifyId for notifyMethod " + notifyMethod, null);
        }

        #endregion Вспомогательные методы
    }
}
