/*
 * Order type as read back from an order. Order's OrderInfo constructor uses only its Id, to set
 * OrderTypeId.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    public class OrderType
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("orderServiceType")]
        public string OrderServiceType { get; set; }

        public OrderType()
        {

        }
    }
}
