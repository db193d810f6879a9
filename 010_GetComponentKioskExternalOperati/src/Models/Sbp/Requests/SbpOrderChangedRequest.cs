/*
 * SBP variant of the order-changed request; it forwards the old and new order ids, the session and
 * the key.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Common.Requests;

namespace Get.Component.KioskExternalOperations.Models.Sbp.Requests;
public class SbpOrderChangedRequest : OrderChangedRequest
{
    public SbpOrderChangedRequest(Guid orderId, Guid newOrderId, Guid userSession, string paymentSystemKey)
        : base(orderId, newOrderId, userSession, paymentSystemKey)
    {
    }
}
