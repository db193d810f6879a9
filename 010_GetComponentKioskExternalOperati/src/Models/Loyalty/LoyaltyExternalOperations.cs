/*
 * Binds each loyalty operation name to the matching method of one processor supplied at
 * construction, and exposes the pairs both as typed properties and as a name-keyed dictionary of
 * delegates. The constructor fills all fifteen get-only tuple properties. The first read of
 * Operations then builds the dictionary from those properties and caches it. Callers that know the
 * request type can use a property's Function directly. Callers that only have an operation name go
 * through Operations and must cast or dynamically invoke the returned Delegate with the matching
 * request type.
 */
using Get.Component.KioskExternalOperations.Models.Common;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Common.Responses;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using System;
using System.Collections.Generic;

namespace Get.Component.KioskExternalOperations.Models.Loyalty
{
    public class LoyaltyExternalOperations : ExternalOperationNames
    {
        /// <summary>
        /// Each assignment creates a delegate bound to this processor instance, so every later call
        /// on any Function or Operations entry goes to the same processor. A null processor fails
        /// here during construction, not later at dispatch.
        /// </summary>
        public LoyaltyExternalOperations(ILoyaltyExternalOperationsProcessor loyaltyExternalOperationsProcessor)
        {
            // The explicit Func cast turns the processor's method group into a delegate of exactly
            // the tuple's element type. The name half comes from the inherited constant, so the
            // property and its dictionary key always carry the same string.
            CheckGuestOperation = (LoyaltyCheckGuest, (Func<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>)loyaltyExternalOperationsProcessor.CheckGuestOperation);
            RegisterGuestOperation = (LoyaltyRegisterGuest, (Func<LoyaltyRegisterGuestRequest, LoyaltyRegisterGuestResponse>)loyaltyExternalOperationsProcessor.RegisterGuestOperation);
            IdentifyGuestOperation = (LoyaltyIdentify, (Func<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>)loyaltyExternalOperationsProcessor.IdentifyGuestOperation);
            CheckoutGuestOperation = (LoyaltyCheckoutGuest, (Func<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>)loyaltyExternalOperationsProcessor.CheckoutGuestOperation);
            RequestCodeOperation = (LoyaltyRequestCode, (Func<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse>)loyaltyExternalOperationsProcessor.RequestCodeOperation);
            VerifyCodeOperation = (LoyaltyVerifyCode, (Func<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>)loyaltyExternalOperationsProcessor.VerifyCodeOperation);
            AddCouponOperation = (AddCoupon, (Func<LoyaltyAddCouponRequest, LoyaltyAddCouponResponse>)loyaltyExternalOperationsProcessor.AddCouponOperation);
            HoldAuthOperation = (HoldAuth, (Func<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>)loyaltyExternalOperationsProcessor.HoldAuthOperation);
            HoldPaymentOperation = (HoldPayment, (Func<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>)loyaltyExternalOperationsProcessor.HoldPaymentOperation);
            OrderChangedOperation = (OrderChanged, (Func<LoyaltyOrderChangedRequest, LoyaltyOrderChangedResponse>)loyaltyExternalOperationsProcessor.OrderChangedOperation);
            CancelPaymentOperation = (CancelPayment, (Func<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse>)loyaltyExternalOperationsProcessor.CancelPaymentOperation);
            InitializeExternalPluginOperation = (InitializeExternalPlugin, (Func<InitializeExternalPluginRequest, InitializeExternalPluginResponse>)loyaltyExternalOperationsProcessor.InitializeExternalPluginOperation);
            ApplyDiscountsAndGiftedProductsOperation = (ApplyDiscountsAndGiftedProducts, (Func<LoyaltyApplyDiscountsAndGiftedProductsRequest, LoyaltyApplyDiscountsAndGiftedProductsResponse>)loyaltyExternalOperationsProcessor.ApplyDiscountsAndGiftedProductsOperation);
            GetImageOperation = (GetImage, (Func<GetImageRequest, GetImageResponse>)loyaltyExternalOperationsProcessor.GetImageOperation);
            SelectOffersOperation = (SelectOffers, (Func<SelectOffersRequest, SelectOffersResponse>)loyaltyExternalOperationsProcessor.SelectOffersOperation);
        }

        /// <summary>
        /// Holds the lazily built lookup; it stays null until Operations is first read.
        /// </summary>
        private Dictionary<string, Delegate> _operations;

        /// <summary>
        /// The ?? assignment builds the dictionary only on the first read and returns the same
        /// cached instance afterwards, so changes a caller makes to it are seen by every later
        /// reader.
        /// </summary>
        public Dictionary<string, Delegate> Operations => (_operations ?? (_operations = CreateOperations()));

        /// <summary>
        /// Each operation property is get-only and set once in the constructor, so a
        /// name-to-function pairing is fixed for the life of the instance.
        /// </summary>
        public (string Name, Func<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse> Function) CheckGuestOperation { get; }

        public (string Name, Func<LoyaltyRegisterGuestRequest, LoyaltyRegisterGuestResponse> Function) RegisterGuestOperation { get; }

        public (string Name, Func<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse> Function) IdentifyGuestOperation { get; }

        public (string Name, Func<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse> Function) CheckoutGuestOperation { get; }

        public (string Name, Func<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse> Function) RequestCodeOperation { get; }

        public (string Name, Func<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse> Function) VerifyCodeOperation { get; }

        public (string Name, Func<LoyaltyAddCouponRequest, LoyaltyAddCouponResponse> Function) AddCouponOperation { get; }

        public (string Name, Func<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse> Function) HoldAuthOperation { get; }

        public (string Name, Func<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse> Function) HoldPaymentOperation { get; }

        public (string Name, Func<LoyaltyOrderChangedRequest, LoyaltyOrderChangedResponse> Function) OrderChangedOperation { get; }

        public (string Name, Func<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse> Function) CancelPaymentOperation { get; }

        public (string Name, Func<InitializeExternalPluginRequest, InitializeExternalPluginResponse> Function) InitializeExternalPluginOperation { get; }

        public (string Name, Func<LoyaltyApplyDiscountsAndGiftedProductsRequest, LoyaltyApplyDiscountsAndGiftedProductsResponse> Function) ApplyDiscountsAndGiftedProductsOperation { get; }

        public (string Name, Func<GetImageRequest, GetImageResponse> Function) GetImageOperation { get; }

        public (string Name, Func<SelectOffersRequest, SelectOffersResponse> Function) SelectOffersOperation { get; }

        /// <summary>
        /// Copies each of the fifteen tuple properties into one entry, keyed by Name and storing
        /// Function as an untyped Delegate. For example, looking up CheckGuestOperation.Name
        /// returns the same delegate as CheckGuestOperation.Function. The typed signature is lost
        /// in storage, so a caller must know the request and response types that belong to each
        /// name.
        /// </summary>
        private Dictionary<string, Delegate> CreateOperations()
        {
            // The collection initializer calls Add for each entry. If two properties share a name,
            // or a name is null, the exception is thrown at the first read of Operations, not in
            // the constructor.
            return new Dictionary<string, Delegate>
            {
                { CheckGuestOperation.Name, CheckGuestOperation.Function},
                { RegisterGuestOperation.Name, RegisterGuestOperation.Function},
                { IdentifyGuestOperation.Name, IdentifyGuestOperation.Function},
                { CheckoutGuestOperation.Name, CheckoutGuestOperation.Function},
                { RequestCodeOperation.Name, RequestCodeOperation.Function},
                { VerifyCodeOperation.Name, VerifyCodeOperation.Function},
                { AddCouponOperation.Name, AddCouponOperation.Function},
                { HoldAuthOperation.Name, HoldAuthOperation.Function},
                { HoldPaymentOperation.Name, HoldPaymentOperation.Function},
                { OrderChangedOperation.Name, OrderChangedOperation.Function},
                { CancelPaymentOperation.Name, CancelPaymentOperation.Function},
                { InitializeExternalPluginOperation.Name, InitializeExternalPluginOperation.Function},
                { ApplyDiscountsAndGiftedProductsOperation.Name, ApplyDiscountsAndGiftedProductsOperation.Function},
                { GetImageOperation.Name, GetImageOperation.Function},
                { SelectOffersOperation.Name, SelectOffersOperation.Function},
            };
        }
    }
}
