using System;
using Get.Component.KioskExternalOperations.Models.Common.Requests;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests;

/// <summary>
/// Moves the loyalty payment from orderId to newOrderId.
/// </summary>
public class LoyaltyOrderChangedRequest : OrderChangedRequest
{
    public LoyaltyOrderChangedRequest(Guid orderId, Guid newOrderId, Guid userSession, string paymentSystemKey)
        : base(orderId, newOrderId, userSession, paymentSystemKey)
    {
    }
}
