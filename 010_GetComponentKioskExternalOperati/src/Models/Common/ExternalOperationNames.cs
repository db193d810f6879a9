/*
 * String constants that name the external operations: loyalty guest flow, coupons, payment hold
 * and cancel, print, plugin init, discounts, images and offers. Code compares and sends the string
 * values, not the constant names.
 */
namespace Get.Component.KioskExternalOperations.Models.Common
{
    public class ExternalOperationNames
    {
        public const string LoyaltyCheckGuest = "loyaltyCheck";
        public const string LoyaltyRegisterGuest = "loyaltyRegister";
        public const string LoyaltyIdentify = "loyaltyIdentify";
        /// <summary>
        /// The value here is loyaltyLogout, so the name sent at runtime does not match this
        /// constant's name.
        /// </summary>
        public const string LoyaltyCheckoutGuest = "loyaltyLogout";
        public const string LoyaltyRequestCode = "loyaltyRequestCode";
        public const string LoyaltyVerifyCode = "loyaltyVerifyCode";
        public const string AddCoupon = "addCoupon";
        public const string HoldAuth = "holdAuth";
        public const string HoldPayment = "holdPayment";
        public const string OrderChanged = "orderChanged";
        public const string CancelPayment = "cancelPayment";
        public const string AdditionalPrintInformation = "additionalPrintInformation";
        public const string InitializeExternalPlugin = "initializeExternalPlugin";
        public const string ApplyDiscountsAndGiftedProducts = "applyDiscountsAndGiftedProducts";
        public const string GetImage = "getImage";
        public const string SelectOffers = "selectOffers";
    }
}
