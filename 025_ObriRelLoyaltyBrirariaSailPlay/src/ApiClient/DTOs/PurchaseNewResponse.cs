/*
 * Extends Response with the created Purchase and a CartInfo read from the same JSON.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class PurchaseNewResponse : Response
    {
        [JsonProperty("purchase")]
        public Purchase Purchase { get; set; }
        [JsonProperty("cart")]
        public CartInfo Cart { get; set; }
    }
}
