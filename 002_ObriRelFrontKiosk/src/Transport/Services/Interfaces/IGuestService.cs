/*
 * JSON-RPC guest and loyalty operations for a kiosk session, mostly keyed by userSession and a
 * loyaltyProvider. They cover checking, registering and identifying a guest, requesting and
 * confirming a verification code, and checkout. They also cover coupons, holding and cancelling
 * loyalty payments, ready notifications and offer selection.
 */
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Get.KioskData.DTOs.RegisterGuestExternal;

namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    public interface IGuestService : IJsonRpcService
    {
        LoyaltyCheckGuestResponse CheckGuest(string loyaltyProvider, string identifierType, string identifier,
            string userSession);

        string RegisterGuest(string userSession, string loyaltyProvider, string identifierType, string identifier,
            GuestInfo info);

        LoyaltyRequestCodeResponse RequestCode(string userSession, string loyaltyProvider, string identifierType,
            string identifier, string targetAction);

        string ConfirmVerifyGuest(string userSession, string loyaltyProvider, string identifierType,
            string identifier, string verificationCode);

        /// <summary>
        /// Parameter order differs between methods: Identify takes identifier before
        /// identifierType, unlike CheckGuest, and RegisterGuest starts with userSession. Positional
        /// callers must follow each signature exactly.
        /// </summary>
        LoyaltyIdentifyGuestResponse Identify(string loyaltyProvider, string identifier, string identifierType,
            string userSession);

        string CheckoutGuest(string userSession, string loyaltyProvider);

        LoyaltyAddCouponResponse AddCoupon(string type, string value, string userSession);

        LoyaltyHoldPaymentResponse HoldPayment(string customerId, int paymentSum, string paymentSystemKey,
            string userSession, string walletId);

        LoyaltyHoldAuthResponse HoldAuth(string extPaymentId, string extPaymentPass, string paymentSystemKey,
            string userSession);

        string CancelPayment(string paymentSystemKey, string userSession);

        bool NotifyOnReady(string notifyId, string notifyMethod, string userSession);

        string SelectOffers(string userSession, List<SelectedOffersGroup> selectedOffers);
    }
}
