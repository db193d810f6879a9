/*
 * Request body for an order return, carrying only club, counterparty and external order number;
 * ApiClient.IikoBarReturnOrder serializes and queues it.
 */
using Newtonsoft.Json;

namespace SymeVo.Plugin.Talbetia.ApiClient.Models
{
    public class IikoBarReturnOrderReq
    {
        [JsonProperty("club_id")]
        public string ClubId { get; set; }

        [JsonProperty("counterparty_id")]
        public string Counterpartyid { get; set; }

        [JsonProperty("order_externalNumber")]
        public string OrderExternalNumber { get; set; }
    }
}
