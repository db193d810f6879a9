/*
 * Maps one stop-list entry, with public fields bound by Newtonsoft.Json. Because Item holds a list
 * of Item, a single class covers both the terminal-group level and the product level of the nested
 * JSON. Fields absent at a level stay at their defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.OutOfStockItems
{
    public class Item
    {
        [JsonProperty("terminalGroupId")]
        public string TerminalGroupId;
        [JsonProperty("items")]
        public List<Item> Items;
        [JsonProperty("balance")]
        public int Balance;
        [JsonProperty("productId")]
        public string ProductId;
        /// <summary>
        /// SizeId is typed object, so it receives whatever token the JSON holds, such as null or a
        /// string.
        /// </summary>
        [JsonProperty("sizeId")]
        public object SizeId;
        [JsonProperty("sku")]
        public string Sku;
        [JsonProperty("dateAdd")]
        public string DateAdd;
    }
}
