/*
 * SBP variant of the cancel-payment request; it forwards the order id and hold payment response
 * unchanged.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Common.Requests;

namespace Get.Component.KioskExternalOperations.Models.Sbp.Requests;
public class SbpCancelPaymentRequest : CancelPaymentRequest
{
    public SbpCancelPaymentRequest(Guid orderId, string holdPaymentResponse)
        : base(orderId, holdPaymentResponse)
    {
    }
}
