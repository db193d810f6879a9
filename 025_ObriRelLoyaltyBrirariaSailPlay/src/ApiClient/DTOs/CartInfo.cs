/*
 * Deserializes a cart status string and its nested Cart object from JSON.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class CartInfo
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("cart")]
        public Cart Cart { get; set; }
    }
}
