/*
 * Wraps an order returned by the service together with its creation result: ids, external number,
 * a numeric timestamp, a creation status string, an untyped error payload and the order itself.
 * Order's OrderInfo constructor reads the nested order to build a new request.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    public class OrderInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        [JsonProperty("posId")]
        public Guid PosId { get; set; }
        [JsonProperty("externalNumber")]
        public string ExternalNumber { get; set; }
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }
        [JsonProperty("creationStatus")]
        public string CreationStatus { get; set; }
        [JsonProperty("errorInfo")]
        public object ErrorInfo { get; set; }
        [JsonProperty("order")]
        public Order Order { get; set; }

        public OrderInfo()
        {

        }
    }
}
