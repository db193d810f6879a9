/*
 * Serializes the token, the store department and the order number for a purchase confirmation, and
 * fills in none of them itself.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Requests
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
