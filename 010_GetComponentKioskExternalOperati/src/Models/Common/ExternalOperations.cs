/*
 * Defines the string keys that name each external kiosk operation, grouped by loyalty, coupon,
 * payment, printing, plugin setup, discounts and images. As compile-time constants, they are
 * copied into any code that references them.
 */
namespace Get.Component.KioskExternalOperations.Models.Common
{
    public class ExternalOperations
    {
        public const string LoyaltyCheckGuest = "loyaltyCheck";
        public const string LoyaltyRegisterGuest = "loyaltyRegister";
        public const string LoyaltyIdentify = "loyaltyIdentify";
        /// <summary>
        /// The key for this constant is "loyaltyLogout", not a checkout-style string, so callers
        /// must match on that exact text.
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
    }
}
