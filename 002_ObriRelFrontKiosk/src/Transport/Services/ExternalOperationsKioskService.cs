/*
 * Wraps each kiosk external operation in a typed method. Every Has* property asks the inherited
 * ProviderHasOperationByName whether any plugin offers that operation. Every *External method
 * forwards a request to one named provider through the inherited CallExternalOperation, passing
 * the operation name that matches its request and response types. The constructor sets the static
 * loyalty provider on FenvoDexPlugin, so it must run before anything reads that value. Print info
 * is gathered from all providers in one call, while the mark check goes to the static marking
 * service rather than to an external operation.
 */
using System;
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.KioskData.DTOs;
using ObriRel.Front.Kiosk.Helpers;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    /// <summary>
    /// The kiosk's calls to other plugins (loyalty, payment, marking) through the host's external
    /// operations, by the operation names of the kiosk contract; which plugin offers which operation is
    /// rescanned by the sender.
    /// </summary>
    public class ExternalOperationsKioskService : BrirariaSender
    {
        /// <summary>
        /// EnumHelper turns the configured string into a LoyaltyProviderType. The result is stored
        /// in a static field, so the most recently constructed instance decides the value for the
        /// whole plugin.
        /// </summary>
        public ExternalOperationsKioskService(string loyaltyProvider)
        {
            // The configured provider name is what the kiosk is told (AuthResponse) and what loyalty calls use.
            FenvoDexPlugin.LoyaltyProvider = EnumHelper.GetEnumValue<LoyaltyProviderType>(loyaltyProvider);
        }

        /// <summary>
        /// Each Has* property calls ProviderHasOperationByName again on every read; the property
        /// itself keeps no state.
        /// </summary>
        public bool HasCheckGuest => ProviderHasOperationByName(ExternalOperationNames.LoyaltyCheckGuest);
        public bool HasRegisterGuest => ProviderHasOperationByName(ExternalOperationNames.LoyaltyRegisterGuest);
        public bool HasRequestCode => ProviderHasOperationByName(ExternalOperationNames.LoyaltyRequestCode);
        public bool HasVerifyCode => ProviderHasOperationByName(ExternalOperationNames.LoyaltyVerifyCode);
        public bool HasIdentifyGuest => ProviderHasOperationByName(ExternalOperationNames.LoyaltyIdentify);
        public bool HasCheckoutGuest => ProviderHasOperationByName(ExternalOperationNames.LoyaltyCheckoutGuest);
        public bool HasAddCoupon => ProviderHasOperationByName(ExternalOperationNames.AddCoupon);
        public bool HasHoldPayment => ProviderHasOperationByName(ExternalOperationNames.HoldPayment);
        public bool HasHoldAuth => ProviderHasOperationByName(ExternalOperationNames.HoldAuth);
        public bool HasCancelPayment => ProviderHasOperationByName(ExternalOperationNames.CancelPayment);
        public bool HasInitializeExternalPlugin => ProviderHasOperationByName(ExternalOperationNames.InitializeExternalPlugin);

        /// <summary>
        /// True only when the operation is a key in ExternalServices and its list has at least one
        /// provider. An operation with an empty provider list counts as unavailable.
        /// </summary>
        public bool TryGetAvailableLoyaltyProvidersByOperation(string operation, out List<string> providers)
            => ExternalServices.TryGetValue(operation, out providers) && providers.Count > 0;

        /// <summary>
        /// The provider argument names the plugin to call. The operation name has to stay paired
        /// with its request and response type arguments in every wrapper below, or the call goes to
        /// a different operation than the types describe.
        /// </summary>
        public LoyaltyCheckGuestResponse CheckGuestExternal(string provider, LoyaltyCheckGuestRequest request)
            => CallExternalOperation<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>(provider, request, ExternalOperationNames.LoyaltyCheckGuest);

        public LoyaltyRegisterGuestResponse RegisterGuestExternal(string provider, LoyaltyRegisterGuestRequest request)
            => CallExternalOperation<LoyaltyRegisterGuestRequest, LoyaltyRegisterGuestResponse>(provider, request, ExternalOperationNames.LoyaltyRegisterGuest);

        public LoyaltyRequestCodeResponse RequestCodeExternal(string provider, LoyaltyRequestCodeRequest request)
            => CallExternalOperation<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse>(provider, request, ExternalOperationNames.LoyaltyRequestCode);

        public LoyaltyVerifyCodeResponse VerifyCodeExternal(string provider, LoyaltyVerifyCodeRequest request)
            => CallExternalOperation<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>(provider, request, ExternalOperationNames.LoyaltyVerifyCode);

        public LoyaltyIdentifyGuestResponse IdentifyGuestExternal(string provider, LoyaltyIdentifyGuestRequest request)
            => CallExternalOperation<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>(provider, request, ExternalOperationNames.LoyaltyIdentify);

        /// <summary>
        /// The request and response types are LoyaltyCheckOut*, while the operation name is
        /// LoyaltyCheckoutGuest.
        /// </summary>
        public LoyaltyCheckOutResponse CheckoutGuestExternal(string provider, LoyaltyCheckOutRequest request)
            => CallExternalOperation<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>(provider, request, ExternalOperationNames.LoyaltyCheckoutGuest);

        public LoyaltyAddCouponResponse AddCouponExternal(string provider, LoyaltyAddCouponRequest request)
            => CallExternalOperation<LoyaltyAddCouponRequest, LoyaltyAddCouponResponse>(provider, request, ExternalOperationNames.AddCoupon);

        public LoyaltyHoldPaymentResponse HoldPaymentExternal(string provider, LoyaltyHoldPaymentRequest request)
            => CallExternalOperation<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>(provider, request, ExternalOperationNames.HoldPayment);

        public LoyaltyHoldAuthResponse HoldAuthExternal(string provider, LoyaltyHoldAuthRequest request)
            => CallExternalOperation<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>(provider, request, ExternalOperationNames.HoldAuth);

        public LoyaltyCancelPaymentResponse CancelPaymentExternal(string provider, LoyaltyCancelPaymentRequest request)
            => CallExternalOperation<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse>(provider, request, ExternalOperationNames.CancelPayment);

        /// <summary>
        /// OrderChanged and SelectOffers have no Has* property in this class. Finalize calls
        /// OrderChangedExternal for each payment system that holds funds after it rebuilds an
        /// order.
        /// </summary>
        public LoyaltyOrderChangedResponse OrderChangedExternal(string provider, LoyaltyOrderChangedRequest request)
            => CallExternalOperation<LoyaltyOrderChangedRequest, LoyaltyOrderChangedResponse>(provider, request, ExternalOperationNames.OrderChanged);

        public SelectOffersResponse SelectOffersExternal(string provider, SelectOffersRequest request)
            => CallExternalOperation<SelectOffersRequest, SelectOffersResponse>(provider, request, ExternalOperationNames.SelectOffers);

        /// <summary>
        /// Unlike the other wrappers, this method has no External suffix.
        /// </summary>
        public InitializeExternalPluginResponse InitializeExternalPlugin(string provider, InitializeExternalPluginRequest request)
            => CallExternalOperation<InitializeExternalPluginRequest, InitializeExternalPluginResponse>(provider, request, ExternalOperationNames.InitializeExternalPlugin);

        /// <summary>
        /// What every plugin offering additionalPrintInformation adds to the order's receipt.
        /// </summary>
        public List<AdditionalPrintInfoResponse> GetAdditionalPrintInfoExternal(Guid orderId)
        {
            // Always returns a list, and it is empty when no plugin offers the operation. Finalize
            // can therefore cast it and add to it without a null check.
            var result = new List<AdditionalPrintInfoResponse>();
            if (!ProviderHasOperationByName(ExternalOperationNames.AdditionalPrintInformation))
                return result;

            // CallExternalOperationList takes no provider name, only the order id; whatever it
            // returns is appended in the order it yields.
            result.AddRange(CallExternalOperationList<Guid, AdditionalPrintInfoResponse>(orderId, ExternalOperationNames.AdditionalPrintInformation));
            return result;
        }

        /// <summary>
        /// Whether the mark may be sold, as the marking plugin says: no plugin offers a mark check operation,
        /// the marking plugin (028) sends its marking data to kioskPlugin/getExternalData, and the mark is
        /// checked against that data; without data for the product the mark is not confirmed.
        /// </summary>
        public bool CheckMarkExternal(Guid productId, string commodityMark)
            => Kiosk.Services.ExternalDataOperationService.ExternalDataMarkingOperationsService.CheckMark(productId, commodityMark);
    }
}
