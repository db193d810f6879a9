/*
 * Same shape as CancelPaymentResponse, including transactionId and messages.
 */
using Get.Component.KioskExternalOperations.Models.Common.Responses;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

public class LoyaltyCancelPaymentResponse : CancelPaymentResponse
{
}
