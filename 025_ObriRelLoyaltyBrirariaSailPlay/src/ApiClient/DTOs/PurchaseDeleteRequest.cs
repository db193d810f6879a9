/*
 * Uses the same three keys as the confirm request: token, store department id and order number as
 * a string.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    internal class PurchaseDeleteRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }
        [JsonProperty("order_num")]
        public string OrderNum { get; set; }
    }
}
