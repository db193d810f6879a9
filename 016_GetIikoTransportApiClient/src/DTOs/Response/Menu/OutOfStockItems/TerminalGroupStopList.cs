/*
 * Maps one organization's stop list as read from JSON: the organization id and its nested Item
 * entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.OutOfStockItems
{
    public class TerminalGroupStopList
    {
        [JsonProperty("organizationId")]
        public string OrganizationId;
        [JsonProperty("items")]
        public List<Item> Items;
    }
}
