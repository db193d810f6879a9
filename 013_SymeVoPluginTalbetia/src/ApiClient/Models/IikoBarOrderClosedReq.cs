/*
 * Request body telling 1C that an order was closed, identified by club, counterparty and external
 * order number, with the closed flag sent as iiko_closed.
 */
using Newtonsoft.Json;

namespace SymeVo.Plugin.Talbetia.ApiClient.Models
{
    public class IikoBarOrderClosedReq
    {
        [JsonProperty("club_id")]
        public string ClubId { get; set; }

        [JsonProperty("counterparty_id")]
        public string CounterpartyId { get; set; }

        [JsonProperty("order_externalNumber")]
        public string OrderExternalNumber { get; set; }

        [JsonProperty("iiko_closed")]
        public bool IikoClosed { get; set; }
    }
}
