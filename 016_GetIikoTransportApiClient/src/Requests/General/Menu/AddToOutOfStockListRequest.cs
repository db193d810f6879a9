/*
 * Builds the JSON body that adds items to the out-of-stock list of one terminal group in one
 * organization. The list is written under items as given, with no null-ignoring attribute.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Request.Menu.AddToOutOfStockList;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Menu
{
    public class AddToOutOfStockListRequest : RequestSinglOrgAndTerminal
    {
        [JsonProperty("items")]
        public List<ItemForAddToOutOfStockList> Items;
        public AddToOutOfStockListRequest(Guid organizationId, Guid terminalGroupId, List<ItemForAddToOutOfStockList> itemsToAddToOutOfStockList) : base(organizationId, terminalGroupId) {
            Items = itemsToAddToOutOfStockList;
        }
    }
}
