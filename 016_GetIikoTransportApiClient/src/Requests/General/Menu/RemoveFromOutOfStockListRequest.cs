/*
 * Builds the JSON body that removes the given items from the out-of-stock list of one terminal
 * group in one organization, written under items.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Menu.RemoveFromOutOfStockList;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Menu
{
    public class RemoveFromOutOfStockListRequest : RequestSinglOrgAndTerminal
    {
        [JsonProperty("items")]
        public List<ItemForRemoveFromOutOfStockList> Items;
        public RemoveFromOutOfStockListRequest(Guid organizationId,Guid terminalGroupId, List<ItemForRemoveFromOutOfStockList> items) : base(organizationId, terminalGroupId) {
            Items = items;
        }
    }
}
