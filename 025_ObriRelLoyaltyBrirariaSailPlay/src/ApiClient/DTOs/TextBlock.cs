/*
 * A text value plus the list of marketing actions attached to it in JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class TextBlock
    {
        [JsonProperty("marketing_action")]
        public List<MarketingAction> MarketingAction { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
