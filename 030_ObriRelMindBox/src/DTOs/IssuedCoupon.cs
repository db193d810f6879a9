/*
 * Pairs a promotion with the coupon issued under it in an order.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class IssuedCoupon
    {
        [JsonProperty("promotion")]
        public Promotion Promotion { get; set; }
        [JsonProperty("coupon")]
        public Coupon Coupon { get; set; }

    }
}
