/*
 * The SBP order-changed result reuses the HoldPaymentResponse shape.
 */
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace Get.Component.KioskExternalOperations.Models.Sbp.Responses;
public class SbpOrderChangedResponse : HoldPaymentResponse
{
}
