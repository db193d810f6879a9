/*
 * Request body with a token, an integer store department id and an order number string, serialized
 * under snake_case keys.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    internal class PurchaseConfirmRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }
        [JsonProperty("order_num")]
        public string OrderNum { get; set; }
    }
}
