/*
 * Pairs a coupon with its discount for the current order, held as a double unlike the decimal
 * amounts elsewhere.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class CouponsInfo
    {
        [JsonProperty("coupon")]
        public Coupon Coupon { get; set; }

        [JsonProperty("discountAmountForCurrentOrder")]
        public double DiscountAmountForCurrentOrder { get; set; }
    }
}
