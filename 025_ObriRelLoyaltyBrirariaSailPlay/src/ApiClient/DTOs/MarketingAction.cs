/*
 * One marketing action read from JSON: alias, display name and a decimal price change.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class MarketingAction
    {
        [JsonProperty("alias")]
        public string Alias { get; set; }
        [JsonProperty("price_delta")]
        public decimal PriceDelta { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
