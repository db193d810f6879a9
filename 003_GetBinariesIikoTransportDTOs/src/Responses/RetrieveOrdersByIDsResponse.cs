/*
 * Reply to an order lookup: OrderInfo entries under "orders" plus the inherited correlation id.
 */
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class RetrieveOrdersByIDsResponse : Response
    {
        [JsonProperty(PropertyName = "orders")]
        public List<OrderInfo> Orders { get; set; }
    }
}
