/*
 * Describes a requested promotion that points at a promotion by id or at a coupon.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class RequestedPromotion
    {
        /// <summary>
        /// Defaults to type "discount" with a zero amount; Promotion and Coupon stay null until
        /// set.
        /// </summary>
        public RequestedPromotion()
        {
            Type = "discount";
            Amount = decimal.Zero;
        }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("promotion")]
        public EntityIdContainer Promotion { get; set; }

        [JsonProperty("coupon")]
        public Coupon Coupon { get; set; }
    }
}
