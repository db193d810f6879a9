/*
 * Builds the JSON body that checks the given items against the out-of-stock list of one terminal
 * group. The field has its own name, but its JSON key is items.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Menu
{
    public class CheckItemsInOutOfStockListRequest : RequestSinglOrgAndTerminal
    {
        [JsonProperty("items")]
        public List<Item> ItemsInOutOfStockList;
        public CheckItemsInOutOfStockListRequest(Guid organizationId,Guid terminalGroupId, List<Item> itemsInOutOfStockList) : base(organizationId, terminalGroupId) {
            ItemsInOutOfStockList = itemsInOutOfStockList;
        }
    }
}
