/*
 * Guest registration result, carrying only StatusResponse fields.
 */
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

public class LoyaltyRegisterGuestResponse : StatusResponse
{
}
