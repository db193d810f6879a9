/*
 * Answers the kiosk's start-up handshake. It checks version compatibility and stores the kiosk
 * payment type in the static PaymentTypeKiosk property. Unless in coupon-only mode, it shuts the
 * plugin down when bonus payment is unavailable. The discount-and-gift operation is marked as not
 * implemented.
 */
using Get.Component.KioskExternalOperations.Attributes;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using ObriRel.Front.IIkoCard5.Helpers;
using Resto.Front.Api;
using System.Reflection;

namespace ObriRel.Front.IIkoCard5
{
    public partial class ExternalOperations
    {
		public InitializeExternalPluginResponse InitializeExternalPluginOperation(InitializeExternalPluginRequest initializeExternalPluginRequest)
		{
            // сравнении версий для совместимости плагина и киоска
            var compatible = initializeExternalPluginRequest.KioskPluginVersion >= initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion;
            // Shutdown is requested for an incompatible kiosk, but the method carries on and still
            // returns a response with Compatible false.
            if (!compatible)
            {
                PluginContext.Shutdown($"Unsupported kiosk plugin version. Current version: {initializeExternalPluginRequest.KioskPluginVersion}, " +
                    $"minimal version: {initializeExternalPluginRequest.MinimalSupportedKioskPluginVersion}");
            }

            // The property is static, so every instance sees the payment type from the latest
            // initialization.
            PaymentTypeKiosk = PluginContext.Operations.GetPaymentTypeById(initializeExternalPluginRequest.KioskPaymentTypeId);
            PluginContext.Log.Info($"[InitializeExternalPluginOperation] PaymentTypeKiosk {initializeExternalPluginRequest.KioskPaymentTypeId}");

            if (!Properties.Settings.Default.IsOnlyCoupons && !Helper.IsBonusPaymentAvailable())
            {
                PluginContext.Shutdown(Properties.Resources.BonusPaymentUnavailableMessage);
            }
            return new InitializeExternalPluginResponse
            {
                Compatible = compatible,
                ExternalPluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString()
            };
        }

        [MethodNotImplemented(null)]
        public LoyaltyApplyDiscountsAndGiftedProductsResponse
            ApplyDiscountsAndGiftedProductsOperation(LoyaltyApplyDiscountsAndGiftedProductsRequest
                loyaltyApplyDiscountsAndGiftedProductsRequest)
        {
            throw new System.NotSupportedException();
        }
	}
}
