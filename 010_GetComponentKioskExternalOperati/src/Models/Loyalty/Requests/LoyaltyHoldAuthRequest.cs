/*
 * Loyalty variant of the hold-auth request; all four arguments pass straight to the base
 * constructor.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Common.Requests;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests;

public class LoyaltyHoldAuthRequest : HoldAuthRequest
{
    public LoyaltyHoldAuthRequest(string extPaymentId, string extPaymentPass, string paymentSystemKey, Guid orderId)
        : base(extPaymentId, extPaymentPass, paymentSystemKey, orderId)
    {
    }
}
