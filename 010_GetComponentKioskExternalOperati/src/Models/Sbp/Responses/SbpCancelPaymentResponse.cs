/*
 * SBP cancel result, shaped like CancelPaymentResponse.
 */
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace Get.Component.KioskExternalOperations.Models.Sbp.Responses;
public class SbpCancelPaymentResponse : CancelPaymentResponse
{
}
