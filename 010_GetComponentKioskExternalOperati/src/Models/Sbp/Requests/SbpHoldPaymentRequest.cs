/*
 * SBP variant of the hold-payment request. All six arguments pass to the base unchanged, with the
 * sum as an int.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Common.Requests;

namespace Get.Component.KioskExternalOperations.Models.Sbp.Requests;
public class SbpHoldPaymentRequest : HoldPaymentRequest
{
    public SbpHoldPaymentRequest(
        string customerId,
        Guid orderId,
        int paymentSum,
        string walletId,
        Guid userSession,
        string paymentSystemKey)
        : base(customerId, orderId, paymentSum, walletId, userSession, paymentSystemKey)
    {
    }
}
