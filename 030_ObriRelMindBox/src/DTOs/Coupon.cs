/*
 * A coupon with inherited id fields, its Pool and a status string.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class Coupon : EntityIdContainer
    {
        [JsonProperty("pool")]
        public Pool Pool { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
