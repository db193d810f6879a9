/*
 * Builds the JSON body for out-of-stock items across several organizations, optionally narrowed to
 * given terminal groups.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Menu
{
    public class OutOfStockItemsRequest : RequestMultiOrg
    {
        [JsonProperty("returnSize")]
        public bool ReturnSize;
        /// <summary>
        /// Null by default, and then left out of the JSON. ReturnSize defaults to false and, as a
        /// plain bool, is never null.
        /// </summary>
        [JsonProperty("terminalGroupsIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> TerminalGroupsIds;
        public OutOfStockItemsRequest(List<Guid> organizationIds, List<Guid> terminalGroupsIds = default, bool returnSize = default) 
            : base(organizationIds)
        {
            ReturnSize = returnSize;
            TerminalGroupsIds = terminalGroupsIds;
        }
    }
}
