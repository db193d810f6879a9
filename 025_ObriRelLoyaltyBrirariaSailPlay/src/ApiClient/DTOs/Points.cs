/*
 * Points balance split into total, spent, confirmed, spent extra and unconfirmed counts, each read
 * as a JSON integer.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class Points
    {
        [JsonProperty("total")]
        public int Total { get; set; }
        [JsonProperty("spent")]
        public int Spent { get; set; }
        [JsonProperty("confirmed")]
        public int Confirmed { get; set; }
        [JsonProperty("spent_extra")]
        public int SpentExtra { get; set; }
        [JsonProperty("unconfirmed")]
        public int Unconfirmed { get; set; }
    }
}
