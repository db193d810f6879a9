/*
 * SBP variant of the hold-auth request; all four arguments pass straight to the base constructor.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Common.Requests;

namespace Get.Component.KioskExternalOperations.Models.Sbp.Requests;
public class SbpHoldAuthRequest : HoldAuthRequest
{
    public SbpHoldAuthRequest(string extPaymentId, string extPaymentPass, string paymentSystemKey, Guid orderId)
        : base(extPaymentId, extPaymentPass, paymentSystemKey, orderId)
    {
    }
}
