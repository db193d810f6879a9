/*
 * Reward limits read from JSON. The skus arrive as one string, and the quantity limit and quantity
 * left are integers.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class Rewards
    {
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("skus")]
        public string Skus { get; set; }
        [JsonProperty("quantity_limit")]
        public int QuantityLimit { get; set; }
        [JsonProperty("quantity_left")]
        public int QuantityLeft { get; set; }
    }
}
