/*
 * Loyalty variant of the cancel-payment request; it forwards the order id and hold payment
 * response unchanged.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Common.Requests;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests;

public class LoyaltyCancelPaymentRequest : CancelPaymentRequest
{
    public LoyaltyCancelPaymentRequest(Guid orderId, string holdPaymentResponse)
    : base(orderId, holdPaymentResponse)
    {
    }
}
