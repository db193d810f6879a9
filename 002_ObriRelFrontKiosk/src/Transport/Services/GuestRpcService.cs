/*
 * Exposes kiosk loyalty and payment operations as JSON-RPC methods: guest check, registration,
 * code request and verification, identification, offer selection, logout, coupons, payment hold,
 * hold authorization, cancellation and ready notification. Each public method runs its body
 * through ExceptionHandler.ExecuteWithExceptionHandling, reads the per-session dictionary in
 * OrderRpcService.UserSessionDictionary to find the order id, and forwards a request to
 * FenvoDexPlugin.ExternalOperationsKioskService after checking that the matching Has* operation is
 * registered. That session dictionary is the shared state: it holds "orderId", the serialized
 * "identifyGuest" result, a JSON "gifts" list, and per payment key the approved sum plus
 * "holdPayment_" and "holdAuth_" entries. Identify has to come before HoldAuth for non-SBP keys,
 * because HoldAuth requires the cached "identifyGuest". New holds and identifications cancel and
 * drop earlier holds for the same key before recording their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AustinHarris.JsonRpc;
using Resto.Front.Api;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.KioskData.DTOs.RegisterGuestExternal;
using ObriRel.Front.Kiosk.Helpers;
using Get.Component.KioskExternalOperations.Models;
using Get.KioskData.Enums;
using System.Text.RegularExpressions;
using ObriRel.Front.Kiosk.Services.Server;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Get.KioskData.DTOs;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using ObriRel.Front.Kiosk.Services;
using Newtonsoft.Json;
using ObriRel.Front.Kiosk.ApiClient;
using IOrder = Resto.Front.Api.Data.Orders.IOrder;
using IOrderRootItem = Resto.Front.Api.Data.Orders.IOrderRootItem;
using IProduct = Resto.Front.Api.Data.Assortment.IProduct;
using IdentifierType = Get.Component.KioskExternalOperations.Enums.IdentifierType;
using TargetAction = Get.Component.KioskExternalOperations.Enums.TargetAction;
using Message = Get.Component.KioskExternalOperations.Models.Common.Message;

namespace ObriRel.Front.Kiosk.Transport.Services;

public class GuestRpcService : JsonRpcService, IGuestService
{
    /// <summary>
    /// Parses a name case-insensitively into TEnum through Enum.Parse, so an unknown name throws
    /// ArgumentException rather than yielding a default; CheckGuest and RegisterGuest use it, the
    /// other methods use EnumHelper.GetEnumFromString.
    /// </summary>
    private TEnum GetEnumFromString<TEnum>(string enumString) where TEnum : struct
    {
        return (TEnum)Enum.Parse(typeof(TEnum), enumString, true);
    }

    /// <summary>
    /// Resolves the order id from the session, refuses the plugin's default phone, and returns the
    /// external provider's check result; an empty provider name or an unregistered check operation
    /// ends in error 2041 instead.
    /// </summary>
    [JsonRpcMethod("loyaltyCheck")]
    public LoyaltyCheckGuestResponse CheckGuest(string loyaltyProvider, string identifierType,
        string identifier,
        string userSession)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            // Stays Guid.Empty, and is sent to the provider as such, when the session or its
            // "orderId" entry is absent.
            var orderId = Guid.Empty;
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                orderId = Guid.Parse(orderIdObject.ToString());
            }

            // The default phone is rejected before any provider call, so this value never reaches
            // the provider.
            if (identifier == FenvoDexPlugin.DefaultUserPhone)
                throw new JsonRpcException(2041, "It is impossible to check guest with a default phone\"" + identifier + "\".",
                    null!);

            // Both conditions must hold, a registered check operation and a non-empty provider
            // name; otherwise control falls through to the 2041 exception below.
            if (FenvoDexPlugin.ExternalOperationsKioskService.HasCheckGuest && !string.IsNullOrEmpty(loyaltyProvider))
                return FenvoDexPlugin.ExternalOperationsKioskService.CheckGuestExternal(loyaltyProvider,
                    new LoyaltyCheckGuestRequest(GetEnumFromString<IdentifierType>(identifierType), identifier,
                        orderId));

            throw new JsonRpcException(2041, "Check guest failed by identifier " + identifier + " in loyalty provider " + loyaltyProvider + ".", null!);
        }, nameof(CheckGuest));
    }

    /// <summary>
    /// Same session and default-phone handling as CheckGuest but with error code 2141; builds the
    /// request from the identifier, info.GuestName, the parsed identifier type and the order id,
    /// and returns only the Status string of the provider's response.
    /// </summary>
    [JsonRpcMethod("loyaltyRegister")]
    public string RegisterGuest(string userSession, string loyaltyProvider, string identifierType,
        string identifier,
        GuestInfo info)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            var orderId = Guid.Empty;

            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                orderId = Guid.Parse(orderIdObject.ToString());
            }

            if (identifier == FenvoDexPlugin.DefaultUserPhone)
                throw new JsonRpcException(2141, "It is impossible to register guest with a default phone\"" + identifier + "\".",
                    null!);

            // info must be non-null when this branch runs, since its GuestName is read while the
            // request is built.
            if (FenvoDexPlugin.ExternalOperationsKioskService.HasRegisterGuest && !string.IsNullOrEmpty(loyaltyProvider))
                return FenvoDexPlugin.ExternalOperationsKioskService.RegisterGuestExternal(loyaltyProvider,
                    new LoyaltyRegisterGuestRequest(identifier, info.GuestName,
                        GetEnumFromString<IdentifierType>(identifierType), orderId)).Status;

            throw new JsonRpcException(2141, "Register guest failed by identifier " + identifier + " in loyalty provider " + loyaltyProvider + ".", null!);
        }, nameof(RegisterGuest));
    }

    /// <summary>
    /// Keeps the order id as a string and converts it only when building the request, mapping an
    /// empty value to Guid.Empty. The guard is inverted compared with the methods above: a missing
    /// operation or empty provider throws 2341 up front, so the provider call is the final return.
    /// Both the identifier type and the target action are parsed by EnumHelper.
    /// </summary>
    [JsonRpcMethod("loyaltyRequestCode")]
    public LoyaltyRequestCodeResponse RequestCode(string userSession, string loyaltyProvider,
        string identifierType, string identifier, string targetAction)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            var orderId = string.Empty;
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo) &&
                userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                orderId = orderIdObject.ToString();
            }

            if (identifier == FenvoDexPlugin.DefaultUserPhone)
                throw new JsonRpcException(2341,
                    "It is impossible to send verification code to guest with a default phone\"" + identifier +
                    "\".",
                    null!);

            if (!FenvoDexPlugin.ExternalOperationsKioskService.HasRequestCode || string.IsNullOrEmpty(loyaltyProvider))
                throw new JsonRpcException(2341, "Internal error while trying to send verify code.", null!);

            // Example: a session without "orderId" leaves orderId as string.Empty, so the request
            // carries Guid.Empty; a session holding a Guid string yields that Guid through
            // Guid.Parse.
            return FenvoDexPlugin.ExternalOperationsKioskService.RequestCodeExternal(loyaltyProvider,
                new LoyaltyRequestCodeRequest(string.IsNullOrEmpty(orderId) ? Guid.Empty : Guid.Parse(orderId), loyaltyProvider,
                    EnumHelper.GetEnumFromString<IdentifierType>(identifierType), identifier,
                    EnumHelper.GetEnumFromString<TargetAction>(targetAction)));
        }, nameof(RequestCode));
    }

    /// <summary>
    /// Returns the Status of the provider's verify-code response; error code 2341 is shared with
    /// RequestCode for both the default-phone and the missing-operation cases, so the code alone
    /// does not tell the two methods apart.
    /// </summary>
    [JsonRpcMethod("loyaltyVerifyCode")]
    public string ConfirmVerifyGuest(string userSession, string loyaltyProvider, string identifierType,
        string identifier, string verificationCode)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            var orderId = string.Empty;
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                orderId = orderIdObject.ToString();
            }

            if (identifier == FenvoDexPlugin.DefaultUserPhone)
                throw new JsonRpcException(2341,
                    "It is impossible to verify the verification code to guest with a default phone\"" + identifier +
                    "\".",
                    null!);

            if (FenvoDexPlugin.ExternalOperationsKioskService.HasVerifyCode && !string.IsNullOrEmpty(loyaltyProvider))
                return FenvoDexPlugin.ExternalOperationsKioskService.VerifyCodeExternal(loyaltyProvider,
                    new LoyaltyVerifyCodeRequest(string.IsNullOrEmpty(orderId) ? Guid.Empty : Guid.Parse(orderId), identifier, verificationCode)).Status;

            throw new JsonRpcException(2341, "Internal error when trying to verify the verification code.", null!);
        }, nameof(ConfirmVerifyGuest));
    }

    /// <summary>
    /// Checks run in a different order here: the default phone and operation availability are
    /// rejected with 3001 before the session is read. On success the provider name is set on the
    /// result and the result is cached in the session through CheckAndAddIdentifyToCache, which
    /// HoldAuth later depends on.
    /// </summary>
    [JsonRpcMethod("loyaltyIdentify")]
    public LoyaltyIdentifyGuestResponse Identify(string loyaltyProvider, string identifier, string identifierType,
        string userSession)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            if (identifier == FenvoDexPlugin.DefaultUserPhone)
                throw new JsonRpcException(3001,
                    "It is impossible to authorize a default user into an order \"" + identifier + "\".", null!);

            if (!FenvoDexPlugin.ExternalOperationsKioskService.HasIdentifyGuest || string.IsNullOrEmpty(loyaltyProvider))
                throw new JsonRpcException(3001, "Guest with identifier " + identifier + " not found.", null!);
    

            var orderId = string.Empty;
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                orderId = orderIdObject.ToString();
            }

            var identifyGuestResult = FenvoDexPlugin.ExternalOperationsKioskService.IdentifyGuestExternal(
                loyaltyProvider,
                new LoyaltyIdentifyGuestRequest(identifier, EnumHelper.GetEnumFromString<IdentifierType>(identifierType), string.IsNullOrEmpty(orderId) ? Guid.Empty : Guid.Parse(orderId)));
            
            // A null result from the provider is reported as "not found" with the same 3001 code
            // used for the availability check above.
            if (identifyGuestResult == null)
                throw new JsonRpcException(3001, "Guest with identifier " + identifier + " not found.", null!);

            // The request built above carries no provider name, so it is set on the result here,
            // before the result is cached and returned.
            identifyGuestResult.LoyaltyProvider = loyaltyProvider;

            // Caching runs before the return, so the serialized copy in the session already
            // includes LoyaltyProvider, and any gifts CheckGifts drops are also gone from the
            // returned object.
            CheckAndAddIdentifyToCache(identifyGuestResult, userSession, loyaltyProvider);

            return identifyGuestResult;
        }, nameof(Identify));
    }

    /// <summary>
    /// Sends the chosen offer groups for the session's order to the plugin's configured
    /// LoyaltyProvider rather than a caller-supplied one, then merges any gifted products from the
    /// response into the session's JSON "gifts" list by ItemId.
    /// </summary>
    [JsonRpcMethod("selectOffers")]
    public string SelectOffers(string userSession, List<SelectedOffersGroup> selectedOffers)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            var orderId = string.Empty;
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                orderId = orderIdObject.ToString();
            }

            // An order id is required here: with no "orderId" in the session, Guid.Parse gets
            // string.Empty and throws a FormatException.
            var selectOffersRequest = new SelectOffersRequest(Guid.Parse(orderId), selectedOffers);
            var selectOffersResponse =
                FenvoDexPlugin.ExternalOperationsKioskService.SelectOffersExternal(
                    FenvoDexPlugin.LoyaltyProvider.ToString(),
                    selectOffersRequest);

            if (selectOffersResponse == null)
                throw new JsonRpcException(2501, "Can't get successfully response from " + FenvoDexPlugin.LoyaltyProvider, null!);

            // With no gifted products in the response, the session's "gifts" entry is left as it
            // was.
            if (selectOffersResponse.GiftedProducts == null)
                return selectOffersResponse.Status;

            
            // Maps each response gift to the session DTO; the response's IsSentToKiosk flag is
            // copied into IsSendedToKiosk.
            var sentGifts = selectOffersResponse.GiftedProducts.Select(g =>
            {
                var gift = new Get.KioskData.DTOs.GiftItem
                {
                    IsDeleted = g.IsDeleted,
                    IsSendedToKiosk = g.IsSentToKiosk,
                    ItemId = g.ItemId,
                    ProductId = g.ProductId
                };

               return gift;
            }).ToList();
            
            // userSessionInfo is non-null at this point: a missing session leaves orderId empty,
            // which already threw at Guid.Parse above.
            if (userSessionInfo.TryGetValue("gifts", out var sessionGifts))
            {
                // The session stores gifts as a JSON string, so the value is turned back into text
                // with ToString before deserializing.
                var deserializeGifts =
                    JsonConvert.DeserializeObject<List<Get.KioskData.DTOs.GiftItem>>(sessionGifts.ToString());
                // A stored JSON "null" deserializes to null, and in that case the new gifts are
                // not written to the session.
                if (deserializeGifts == null) return selectOffersResponse.Status;

                // ToDictionary throws ArgumentException if the stored list holds two gifts with
                // the same ItemId.
                var giftDictionary = deserializeGifts.ToDictionary(g => g.ItemId);
                // Example: stored gifts A and B, response gifts B and C: B is matched by ItemId
                // and takes the response's IsDeleted and IsSendedToKiosk through existingGift, C
                // is appended, and A is kept as stored.
                foreach (var giftProduct in sentGifts)
                {
                    if (giftDictionary.TryGetValue(giftProduct.ItemId, out var existingGift))
                    {
                        existingGift.IsDeleted = giftProduct.IsDeleted;
                        existingGift.IsSendedToKiosk = giftProduct.IsSendedToKiosk;
                    }
                    else
                    {
                        deserializeGifts.Add(giftProduct);
                    }
                }

                userSessionInfo["gifts"] = JsonConvert.SerializeObject(deserializeGifts);
            }
            else
            {
                userSessionInfo["gifts"] = JsonConvert.SerializeObject(sentGifts);
            }

            return selectOffersResponse.Status;
        }, nameof(SelectOffers));
    }

    /// <summary>
    /// Logs the guest out at the provider, then marks as deleted every session gift whose order
    /// item is missing or deleted in the front order. When IsOrderWasFinalizedEarly reports that
    /// the connection has no user session, the provider call is skipped and the Status of a freshly
    /// constructed response is returned.
    /// </summary>
    [JsonRpcMethod("loyaltyLogout")]
    public string CheckoutGuest(string userSession, string loyaltyProvider)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            if (FenvoDexPlugin.ExternalOperationsKioskService.HasCheckoutGuest && !string.IsNullOrEmpty(loyaltyProvider))
            {
                if (IsOrderWasFinalizedEarly())
                {
                    return new LoyaltyCheckOutResponse().Status;
                }
                
                var orderId = string.Empty;
                if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                        out Dictionary<string, object> userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
                {
                    orderId = orderIdObject.ToString();
                }

                var checkOutGuestResult = FenvoDexPlugin.ExternalOperationsKioskService.CheckoutGuestExternal(loyaltyProvider,
                    new LoyaltyCheckOutRequest(Guid.Parse(orderId)));
                
                // Without a "gifts" entry there is nothing to reconcile, so the provider's status
                // is returned directly.
                if (!userSessionInfo.TryGetValue("gifts", out var sessionGifts))
                    return checkOutGuestResult.Status;
                
                var gifts = JsonConvert.DeserializeObject<List<Get.KioskData.DTOs.GiftItem>>(sessionGifts.ToString());
                if (gifts == null) return checkOutGuestResult.Status;

                // Gifts are matched to the order's root items by ItemId; a gift with no matching
                // item, or whose item is flagged Deleted, gets IsDeleted = true, while other gifts
                // keep their current flags.
                IOrder order = PluginContext.Operations.GetOrderById(Guid.Parse(orderId));
                foreach (var giftProduct in gifts)
                {
                    IOrderRootItem orderItem = order.Items.FirstOrDefault(x => x.Id == giftProduct.ItemId);
                    if (orderItem == null || orderItem.Deleted)
                    {
                        giftProduct.IsDeleted = true;
                    }
                }

                userSessionInfo["gifts"] = JsonConvert.SerializeObject(gifts);
                return checkOutGuestResult.Status;
            }

            // Reached when the checkout operation is unregistered or the provider name is empty.
            throw new JsonRpcException(2041, "Could find external operation logoutGuest for loyalty provider " + loyaltyProvider, null!);
        }, nameof(CheckoutGuest));
    }
    
    /// <summary>
    /// Alias a caller may send as paymentSystemKey; CheckPaymentSystemKey replaces it with the
    /// configured LoyaltyProvider name.
    /// </summary>
    private const string Loyalty = "loyalty";

    /// <summary>
    /// Picks the provider from those registered for "addCoupon", using the first when several exist
    /// and logging a warning. The session is optional here: without it the order id stays
    /// Guid.Empty and gift checking is skipped.
    /// </summary>
    [JsonRpcMethod("addCoupon")]
    public LoyaltyAddCouponResponse AddCoupon(string type, string value, string userSession)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            // A provider configured as None stops the call before any operation lookup.
            if (FenvoDexPlugin.LoyaltyProvider == LoyaltyProviderType.None)
            {
                throw new JsonRpcException(3001, "LoyaltyProvider not configured in the plugin.", null);
            }

            if (!FenvoDexPlugin.ExternalOperationsKioskService.HasAddCoupon)
            {
                throw new JsonRpcException(3001, "Add coupon operation failed.", null);
            }

            var orderId = Guid.Empty;
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out var userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                orderId = Guid.Parse(orderIdObject.ToString());
            }

            // The out value is used only when the lookup returns true; otherwise loyaltyProviders
            // is null, which the next check turns into error 3001.
            var loyaltyProviders = FenvoDexPlugin.ExternalOperationsKioskService.TryGetAvailableLoyaltyProvidersByOperation("addCoupon", out var providers) ? providers : null;
            if (loyaltyProviders == null || !loyaltyProviders.Any())
            {
                throw new JsonRpcException(3001, "No one loyalty provider registered operation addCoupon", null);
            }

            if (loyaltyProviders.Count > 1)
            {
                 PluginContext.Log.Warn("Found several loyalty providers " + string.Join(",", loyaltyProviders) +
                                     " for operation addCoupon will be used first: " + loyaltyProviders.First());
            }

            var response = FenvoDexPlugin.ExternalOperationsKioskService.AddCouponExternal(loyaltyProviders.First(),
                new LoyaltyAddCouponRequest(orderId, value));

            if (response == null)
            {
                throw new JsonRpcException(3001, "Cannot add coupon to order.", null);
            }
            // Gift validation needs both a session and gifts in the response; CheckGifts then
            // replaces the session's "gifts" entry with the filtered list and also trims
            // response.Gifts, which is returned.
            if (userSessionInfo != null && response.Gifts != null)
                CheckGifts(userSessionInfo, response.Gifts, response.AdditionalInfo);
            return response;
        }, nameof(AddCoupon));
    }

    /// <summary>
    /// Reserves paymentSum at the provider chosen by paymentSystemKey, with the "loyalty" alias
    /// mapped to the configured provider, and skips the call when the session already records the
    /// same sum for that key. After a hold, it cancels and drops any earlier hold for the key,
    /// stores AdditionalInfo under "holdPayment_" plus the key and ApprovedSum under the bare key,
    /// and returns the response without AdditionalInfo.
    /// </summary>
    [JsonRpcMethod("holdPayment")]
    public LoyaltyHoldPaymentResponse HoldPayment(string customerId, int paymentSum, string paymentSystemKey, string userSession, string walletId)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            // Kept so the response echoes the key the caller sent, for example "loyalty", rather
            // than the resolved provider name.
            var origPaymentSystemKey = paymentSystemKey;
            CheckPaymentSystemKey(ref paymentSystemKey);
                    
            // Zero or negative sums are rejected before the session is read or any provider is
            // contacted.
            if (paymentSum <= 0)
                throw new JsonRpcException(3001, "Hold payment for guest " + customerId + " at " + paymentSystemKey + " failed. Payment sum must be greater than 0.", null!);                
            if (!FenvoDexPlugin.ExternalOperationsKioskService.HasHoldPayment)
                throw new JsonRpcException(3001, "Hold payment for guest " + customerId + " at " + paymentSystemKey + " failed.", null!);
            
            var orderId = Guid.Empty;
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                orderId = Guid.Parse(orderIdObject.ToString());
            }
                    
            // Example: an earlier hold stored ApprovedSum 500 under key K; a new request of 500 at
            // K returns an empty response without contacting the provider, while 450 goes through.
            // Unboxing with (int) needs the stored value to be a boxed int.
            if (userSessionInfo.TryGetValue(paymentSystemKey, out var prevPaymentSum) && (int)prevPaymentSum == paymentSum)
            {
                PluginContext.Log.Info(
                    $"Hold payment for user session {userSession} at {paymentSystemKey} payment sum {paymentSum} was skipped. Payment sum is the same as in cache.");
                
                return new LoyaltyHoldPaymentResponse();
            }

            var response = FenvoDexPlugin.ExternalOperationsKioskService.HoldPaymentExternal(paymentSystemKey,
                new LoyaltyHoldPaymentRequest(customerId, orderId, paymentSum, walletId,
                    Guid.Parse(userSession), paymentSystemKey));

            if (response == null)
                throw new JsonRpcException(3001, "Hold payment for guest " + customerId + " at " + paymentSystemKey + " failed.", null!);

            // Keys containing "sbp" in any letter case get refund order data built from the order,
            // session and sum, stored in FenvoDexPlugin.KioskOrderCache under the order id.
            if (IsSbpOrder(paymentSystemKey))
            {
                PluginContext.Log.Info($"Order id: {orderId} is SBP order. Try to generate refund order data.");
                    
                var kioskOrderCache = OrderRpcService.TryGenerateSbpOrderData(orderId, userSession, paymentSum);
                FenvoDexPlugin.KioskOrderCache.AddOrUpdate(orderId, kioskOrderCache);
                    
                PluginContext.Log.Info($"Refund order data generated: {JsonConvert.SerializeObject(kioskOrderCache)}");
            }

            // Guarantees the returned response never carries a null TransactionData.
            response.TransactionData ??= new TransactionData();
            response.PaymentSystemKey = origPaymentSystemKey;
            
            // The earlier hold for this key is cancelled and removed before the new one is added,
            // because Dictionary.Add below throws ArgumentException on an existing "holdPayment_"
            // key; the cancel also needs the old entry still present to read it.
            TryRemoveOldHoldPayment(paymentSystemKey, userSession);
            userSessionInfo.Add("holdPayment_" + paymentSystemKey, response.AdditionalInfo);
            userSessionInfo[paymentSystemKey] = response.ApprovedSum;

            PluginContext.Log.Info("[holdPayment] userSessionInfo: " + JsonConvert.SerializeObject(userSessionInfo));
            // AdditionalInfo stays only in the session, where CancelPayment later reads it; the
            // client gets the response without it.
            response.AdditionalInfo = null;
            response.PaymentSystemKey = origPaymentSystemKey;
            return response;
        }, nameof(HoldPayment));
    }

    /// <summary>
    /// Exact, case-sensitive match: with LoyaltyProvider set to Fidelity, "loyalty" becomes
    /// "Fidelity", while "Loyalty" or any other key passes through unchanged.
    /// </summary>
    public static void CheckPaymentSystemKey(ref string paymentSystemKey)
    {
        paymentSystemKey = paymentSystemKey.Equals(Loyalty) ? FenvoDexPlugin.LoyaltyProvider.ToString() : paymentSystemKey;
    }

    /// <summary>
    /// Authorizes an external payment for the session's order and caches the serialized response
    /// under "holdAuth_" plus the key. It requires an existing session, an "orderId", the HoldAuth
    /// operation and, unless the resolved key contains "SBP" (case-sensitive here, unlike
    /// IsSbpOrder), a cached "identifyGuest" from Identify. Provider messages are only logged,
    /// since HandleMessagesFromLoyaltyResponse is called without pop-ups.
    /// </summary>
    [JsonRpcMethod("holdAuth")]
    public LoyaltyHoldAuthResponse HoldAuth(string extPaymentId, string extPaymentPass, string paymentSystemKey, string userSession)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            var origPaymentSystemKey = paymentSystemKey;
            CheckPaymentSystemKey(ref paymentSystemKey);
            
            if (!OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo))
                throw new JsonRpcException(3001, $"Hold auth at {paymentSystemKey} failed, UserSessionDictionary doesn't contains info for session {userSession}", null!);
            if (!userSessionInfo.ContainsKey("identifyGuest") && !paymentSystemKey.Contains("SBP") )
                throw new JsonRpcException(3001, "Hold auth at " + paymentSystemKey + " failed. First you need to send a identifyGuest request.", null!);
            if (!userSessionInfo.ContainsKey("orderId"))
                throw new JsonRpcException(3001, $"Hold auth at {paymentSystemKey} failed. No order in session.", null!);
              
            if (!FenvoDexPlugin.ExternalOperationsKioskService.HasHoldAuth)
                throw new JsonRpcException(3001, $"Hold auth at '{paymentSystemKey}' failed, external operation HoldAuth doesn't registered", null!);

            // Safe to index here only because the ContainsKey check above already required
            // "orderId".
            var orderId = Guid.Parse(userSessionInfo["orderId"].ToString());
            var response = FenvoDexPlugin.ExternalOperationsKioskService.HoldAuthExternal(paymentSystemKey,
                new LoyaltyHoldAuthRequest(extPaymentId, extPaymentPass, paymentSystemKey, orderId));
            if (response == null)
                throw new JsonRpcException(3001, $"Hold auth at '{paymentSystemKey}' failed, external operation returned null", null!);
            HandleMessagesFromLoyaltyResponse(response.Messages);

            response.PaymentSystemKey = origPaymentSystemKey;
            // For non-SBP keys the response's points or maximum sum may be adjusted from the
            // identification result cached by CheckAndAddIdentifyToCache.
            if (!paymentSystemKey.Contains("SBP"))
            {
                //Иногда необходимо вернуть нулевую максимальную сумму вычета баллов из суммы заказа
#pragma warning disable S1066
                if (FenvoDexPlugin.LoyaltyProvider == LoyaltyProviderType.Fidelity &&
                    userSessionInfo.ContainsKey("isNeedRecreate"))
#pragma warning restore S1066
                {
                    // Из-за бага в карте, передаем 0 в maxSum, чтобы в ObriRel.Front.Kiosk.Services.PaymentService.AddUpdateLoyaltyPayment
                    // была удалена платежка, при попытке повесить колбэк на уже закрытый заказ.
                    PluginContext.Log.Warn("Unsupported iikoCard for delivery orders with enabled 'CreateDeliveryOrderAfterPayment' settings");

                    // MaxSum is zeroed only when the cached guest has a wallet; otherwise the
                    // provider's value is kept.
                    var identifyGuest = JsonConvert.DeserializeObject<Get.KioskData.DTOs.GuestIdentificationResult>(userSessionInfo["identifyGuest"].ToString());
                    if (identifyGuest.Wallet != null)
                        response.MaxSum = 0;
                }
                else
                {
                    //Ардженто не возвращает баллы, запрашиваем их при необходимости
                    if (response.Points == 0 || response.PointsEquiv == 0)
                    {
                        // Either value being 0 triggers the fallback, and both are then set to the
                        // wallet Balance, e.g. Balance 120 gives Points 120 and PointsEquiv 120;
                        // without a wallet the provider's values stay.
                        var identifyGuest =
                            JsonConvert.DeserializeObject<Get.KioskData.DTOs.GuestIdentificationResult>(
                                userSessionInfo["identifyGuest"].ToString());
                        if (identifyGuest.Wallet != null)
                        {
                            response.Points = identifyGuest.Wallet.Balance;
                            response.PointsEquiv = identifyGuest.Wallet.Balance;
                        }
                    }
                }
            }
            
            // Clears the previous auth and cancels any hold payment for this key, SBP keys
            // included, before the new auth is stored; the Add below would throw on a leftover
            // "holdAuth_" key.
            TryRemoveOldHoldAuthAndPayment(paymentSystemKey, userSession);
            userSessionInfo.Add("holdAuth_" + paymentSystemKey, JsonConvert.SerializeObject(response));
            
            return response;
        }, nameof(HoldAuth));
    }

    /// <summary>
    /// Cancels a hold using the AdditionalInfo cached by HoldPayment, falling back to an
    /// "orderChanged_" entry for the key, and then removes the "holdPayment_" entry.
    /// TryRemoveOldHoldPayment also calls it, catching and logging its exceptions.
    /// </summary>
    [JsonRpcMethod("cancelPayment")]
    public string CancelPayment(string paymentSystemKey, string userSession)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            CheckPaymentSystemKey(ref paymentSystemKey);
            
            if (!FenvoDexPlugin.ExternalOperationsKioskService.HasCancelPayment)
                throw new JsonRpcException(3001, "Cancel payment at " + paymentSystemKey + " failed.", null!);
           
            if (!OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo))
                throw new JsonRpcException(3001, $"Failed to cancel payment via {paymentSystemKey} - no sessionInfo.", null!);

            // The second lookup runs only when the first fails and reuses the same out variable,
            // so the hold entry wins when both exist.
            if (!userSessionInfo.TryGetValue("holdPayment_" + paymentSystemKey, out var holdPaymentAdditionalInfo) &&
                !userSessionInfo.TryGetValue("orderChanged_" + paymentSystemKey, out holdPaymentAdditionalInfo))
                throw new JsonRpcException(3001, $"Failed to cancel payment via {paymentSystemKey} - no transaction.", null!);

            var orderId = Guid.Parse(userSessionInfo["orderId"].ToString());
            
            // The cached object is serialized back to JSON for the request; the provider is chosen
            // by the resolved key.
            var response = FenvoDexPlugin.ExternalOperationsKioskService.CancelPaymentExternal(paymentSystemKey,
                new LoyaltyCancelPaymentRequest(orderId, JsonConvert.SerializeObject(holdPaymentAdditionalInfo)));
 
            // Passing false stops TryRemoveOldHoldPayment from calling back into CancelPayment, so
            // the mutual calls end here after the entry is removed.
            TryRemoveOldHoldPayment(paymentSystemKey, userSession, false);
            
            return response.Status;
        }, nameof(CancelPayment));
    }

    /// <summary>
    /// Registers an SMS ready notification through RestApi for the session's order, sending the
    /// DeliveryId instead of the order id for delivery orders. Checks run in order: order present
    /// (4110), method equal to "sms" in any case (4101), phone format (4102), then the REST result
    /// (4110).
    /// </summary>
    [JsonRpcMethod("notifyOnReady")]
    public bool NotifyOnReady(string notifyId, string notifyMethod, string userSession)
    {
        return ExceptionHandler.ExecuteWithExceptionHandling(() =>
        {
            var orderId = string.Empty;
            
            if (OrderRpcService.UserSessionDictionary.TryGetValue(userSession, out Dictionary<string, object> userSessionInfo) && userSessionInfo.TryGetValue("orderId", out var orderIdObject))
            {
                var order = PluginContext.Operations.GetOrderById(Guid.Parse(orderIdObject.ToString()));
                orderId =  order is Resto.Front.Api.Data.Orders.IDeliveryOrder deliveryOrder ? deliveryOrder.DeliveryId.ToString() : orderIdObject.ToString();
            }

            if (string.IsNullOrEmpty(orderId))
                throw new JsonRpcException(4110, "EMPTY GUID ORDER - Error while registering notification", null!);
            
            if (notifyMethod.ToLower() != "sms")
                throw new JsonRpcException(4101, "Unknown notifyMethod: " + notifyMethod, null!);

            // IsPhoneNumber returns false for a malformed number but throws its own 4102 for a
            // blank one.
            if (!IsPhoneNumber(notifyId, notifyMethod))
                throw new JsonRpcException(4102, "Invalid notifyId for notifyMethod " + notifyMethod + ": " + notifyId, null!);
            
            var res = RestApi.NotifyOnReadyRequest(notifyId, orderId);
            if (!res)
                throw new JsonRpcException(4110, "Error while registering notification", null!);

            return res;

        }, nameof(NotifyOnReady));
    }
    
    /// <summary>
    /// Reads the connection id carried by the current JSON-RPC context and looks it up in
    /// WsHandler.ConnectedClientsCache; an empty UserSessionId there is treated as an
    /// early-finalized order, so CheckoutGuest returns without calling the provider.
    /// </summary>
    private bool IsOrderWasFinalizedEarly()
    {
        // connectionId
        var connectionInfo = (Guid)JsonRpcContext.Current().Value;
        
        if (!string.IsNullOrEmpty(WsHandler
                .ConnectedClientsCache.GetValueOrDefault(connectionInfo).UserSessionId))
        {
            return false;
        }

        PluginContext.Log.Info(
            $"For connection id: {connectionInfo}, user session id is null, because order was finalized early, logout operation will be skipped");

        return true;
    }

    #region Private Methods

    /// <summary>
    /// Creates the session dictionary if absent, replaces any previous "identifyGuest" entry,
    /// validates gifts into "gifts" when present, stores the serialized response, then drops the
    /// old hold auth and cancels any old hold payment for the provider key, so a re-identified
    /// guest starts without earlier holds.
    /// </summary>
    private void CheckAndAddIdentifyToCache(LoyaltyIdentifyGuestResponse identifyGuestResponse,
        string userSession, string loyaltyProvider)
    {
        if (!OrderRpcService.UserSessionDictionary.TryGetValue(userSession, out var userSessionInfo))
        {
            userSessionInfo = new Dictionary<string, object>();
            OrderRpcService.UserSessionDictionary.Add(userSession, userSessionInfo);
        }

        if (userSessionInfo.ContainsKey("identifyGuest"))
        {
            userSessionInfo.Remove("identifyGuest");
        }

        if (identifyGuestResponse.Gifts != null)
        {
            CheckGifts(userSessionInfo, identifyGuestResponse.Gifts, identifyGuestResponse.AdditionalInfo);
        }
        
        // Serialized after CheckGifts, so gifts removed there are absent from the cached copy as
        // well; the Remove above keeps this Add from throwing on a repeat identification.
        userSessionInfo.Add("identifyGuest", JsonConvert.SerializeObject(identifyGuestResponse));
        TryRemoveOldHoldAuthAndPayment(loyaltyProvider, userSession);
    }

    /// <summary>
    /// For each gift not yet sent to the kiosk, checks that its ProductId is in the cached menu's
    /// Products or DishPackages; a gift found in neither is removed from the list by ItemId, and a
    /// warning is logged and an error raised through AddErrorMessage with the product's name. The
    /// remaining list, already-sent gifts included, replaces the session's "gifts" entry.
    /// </summary>
    private void CheckGifts(Dictionary<string, object> userSessionInfo, List<KioskGift> gifts, List<AdditionalInfoViewModel> additionalInfo)
    {
        userSessionInfo.Remove("gifts");
        IReadOnlyList<IProduct> allProducts = PluginContext.Operations.GetAllProducts();
        // A snapshot array is iterated because gifts.RemoveAll changes the list during the loop.
        var gift = gifts.Where(x => !x.IsSendedToKiosk).ToArray();
        for (int i = 0; i < gift.Length; i++)
        {
            var kioskGift = gift[i];
            if (MenuLoader.CachedMenu.Products.All(x => x.Id != kioskGift.ProductId) &&
                MenuLoader.CachedMenu.DishPackages.All(x => x.Id != kioskGift.ProductId))
            {
                // First throws InvalidOperationException when the product is not among all
                // products, and likewise below when no additional info entry's Data equals the
                // product id string.
                var deniedProduct = allProducts.First(x => x.Id == kioskGift.ProductId);
                gifts.RemoveAll(x => x.ItemId == kioskGift.ItemId);

                var giftInfo = additionalInfo.First(x => x.Data == kioskGift.ProductId.ToString());
                var additionalInfoResult = new AdditionalInfoResult()
                { Header = giftInfo.Header, DataType = AdditionalInfoDataType.Text, Data = "" };
                additionalInfoResult.Footer =
                    string.Format(Properties.Resources.GiftFooterError, deniedProduct?.Name);

                PluginContext.Log.Warn(
                    $"Can’t add a gift - there is no dish in the current menu. Product \"{deniedProduct?.Name}\" (\"{deniedProduct?.Id}\")");
                PluginContext.Operations.AddErrorMessage(
                    "Can’t add a gift - there is no dish in the current menu.\n \"" + deniedProduct?.Name + "\"",
                    "FenvoDex");
            }
        }

        userSessionInfo.Add("gifts", JsonConvert.SerializeObject(gifts));
    }

    private void TryRemoveOldHoldAuthAndPayment(string paymentSystemKey, string userSession)
    {
        TryRemoveOldHoldAuth(userSession, paymentSystemKey);
        TryRemoveOldHoldPayment(paymentSystemKey, userSession);
    }

    /// <summary>
    /// For a non-blank key, looks for "holdPayment_" plus the key; if present and cancelPayment is
    /// true, cancels it through CancelPayment, logging errors as warnings without stopping, and
    /// then removes the entry.
    /// </summary>
    private void TryRemoveOldHoldPayment(string paymentSystemKey, string userSession, bool cancelPayment = true)
    {
        OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo);

        List<string> payments = new List<string>();
        if (string.IsNullOrWhiteSpace(paymentSystemKey))
            payments.AddRange(userSessionInfo.Keys.Where(x => x.Contains("holdPayment_")));
        else
            payments.Add(paymentSystemKey);
        
        foreach (string payment in payments)
        {
            PluginContext.Log.Info($"Try removing old hold payment[{payment}]...");
            if (userSessionInfo.ContainsKey($"holdPayment_{payment}"))
            {
                if (cancelPayment)
                {
                    try
                    {
                        PluginContext.Log.Info($"Try cancel hold payment[{payment}]...");

                        // On success CancelPayment removes the entry itself; the Remove below
                        // covers the case where cancelling threw.
                        CancelPayment(payment, userSession);

                        PluginContext.Log.Info($"Hold payment[{payment}] canceled.");
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Warn($"Cancel payment[{payment}] error: {e.Message}");
                    }
                }
                userSessionInfo.Remove($"holdPayment_{payment}");

                PluginContext.Log.Info($"Hold payment[{payment}] removed from session.");
            }
            else
            {
                PluginContext.Log.Info($"The session has not been hold payment[{payment}] before.");
            }
        }
    }

    /// <summary>
    /// Removes "holdAuth_" plus the key when present; unlike hold payments, no external
    /// cancellation is made for an auth.
    /// </summary>
    private void TryRemoveOldHoldAuth(string userSession, string paymentSystemKey)
    {
        OrderRpcService.UserSessionDictionary.TryGetValue(userSession,
                    out Dictionary<string, object> userSessionInfo);

        List<string> payments = new List<string>();
        if (string.IsNullOrWhiteSpace(paymentSystemKey))
            payments.AddRange(userSessionInfo.Keys.Where(x => x.Contains("holdAuth_")));
        else
            payments.Add(paymentSystemKey);

        foreach (var payment in payments)
        {
            PluginContext.Log.Info($"Try removing old hold auth[{payment}]...");
            if (userSessionInfo.ContainsKey($"holdAuth_{payment}"))
            {
                userSessionInfo.Remove($"holdAuth_{payment}");

                PluginContext.Log.Info($"Hold auth[{payment}] removed from session.");
            }
            else
            {
                PluginContext.Log.Info($"The session has not been hold auth[{payment}] before.");
            }
        }
    }

    /// <summary>
    /// Accepts exactly 11 digits with an optional leading plus, so "+12345678901" passes and
    /// "1234567890" with 10 digits fails; blank input throws 4102 instead of returning false.
    /// </summary>
    private static bool IsPhoneNumber(string number, string notifyMethod)
    {
        if (!string.IsNullOrWhiteSpace(number))
        {
            const string MatchPhonePattern = @"^[\+]?[0-9]{11}$";
            return Regex.IsMatch(number, MatchPhonePattern);
        }
        
        throw new JsonRpcException(4102, "Null notifyId for notifyMethod " + notifyMethod, null!);
    }

    /// <summary>
    /// Case-insensitive, so "SBP" and "sbp_x" both match, whereas HoldAuth's own checks use a
    /// case-sensitive "SBP".
    /// </summary>
    private bool IsSbpOrder(string paymentSystemKey)
    {
        return paymentSystemKey.ToLower().Contains("sbp");
    }
    
    /// <summary>
    /// Logs each message at its level and, with needShowInPopUp, also shows it as a notification,
    /// warning or error message; null or empty lists return at once, and levels other than these
    /// three are ignored.
    /// </summary>
    private void HandleMessagesFromLoyaltyResponse(List<Message> messages, bool needShowInPopUp = false)
    {
        if (messages == null || !messages.Any())
            return;

        foreach (var message in messages)
        {
            switch (message.Level)
            {
                case MessageLevel.Information:
                    PluginContext.Log.Info(message.Text);
                    if (needShowInPopUp)
                        PluginContext.Operations.AddNotificationMessage(message.Text, nameof(FenvoDexPlugin));
                    break;

                case MessageLevel.Warning:
                    PluginContext.Log.Warn(message.Text);
                    if (needShowInPopUp)
                        PluginContext.Operations.AddWarningMessage(message.Text, nameof(FenvoDexPlugin));
                    break;

                case MessageLevel.Error: 
                    PluginContext.Log.Error(message.Text);
                    if (needShowInPopUp)
                        PluginContext.Operations.AddErrorMessage(message.Text, nameof(FenvoDexPlugin));
                    break;
            }
        }
    }

    #endregion
}
