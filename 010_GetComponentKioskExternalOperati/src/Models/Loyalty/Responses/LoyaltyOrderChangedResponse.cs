/*
 * The order-changed result reuses the HoldPaymentResponse shape.
 */
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

public class LoyaltyOrderChangedResponse : HoldPaymentResponse
{
}
