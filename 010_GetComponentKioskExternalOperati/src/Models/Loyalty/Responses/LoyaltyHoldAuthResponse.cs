/*
 * Loyalty hold-auth result, shaped like HoldAuthResponse.
 */
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

public class LoyaltyHoldAuthResponse : HoldAuthResponse
{
}
