/*
 * Request to add a coupon string to the order identified by orderId. The values are set only
 * through the constructor.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Requests
{
    public class LoyaltyAddCouponRequest
    {
        public LoyaltyAddCouponRequest(Guid orderId, string coupon)
        {
            OrderId = orderId;
            Coupon = coupon;
        }

        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }

        [JsonProperty("coupon")]
        public string Coupon { get; private set; }
    }
}
