/*
 * Extends Order with table ids, the waiter, a tab name and a split flag. The split flag is read as
 * plain text.
 */
using System;
using System.Collections.Generic;
using Get.IikoTransportApiClient.DTOs.Response.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Orders.CreateOrder
{
    public class CommonOrder : Order
    {
        /// <summary>
        /// TableIds has no NullValueHandling, so both a JSON null and an absent key leave the list
        /// null, and code reading it has to allow for that.
        /// </summary>
        [JsonProperty("tableIds")]
        public List<Guid> TableIds;
        /// <summary>
        /// Информация о создавшем отказ официанте / курьере
        /// </summary>
        [JsonProperty("waiter", NullValueHandling = NullValueHandling.Ignore)]
        public Waiter Waiter;
        [JsonProperty("tabName", NullValueHandling = NullValueHandling.Ignore)]
        public string TabName;
        [JsonProperty("splitOrderBetweenCashRegisters", NullValueHandling = NullValueHandling.Ignore)]
        public string SplitOrderBetweenCashRegisters;
        
    }
}
