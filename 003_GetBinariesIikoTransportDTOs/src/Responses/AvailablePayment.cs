/*
 * One payment option in a calculation result: its id, the maximum sum allowed, and an int under
 * the key "order".
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class AvailablePayment
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "maxSum")]
        public decimal MaxSum { get; set; }

        [JsonProperty(PropertyName = "order")]
        public int Order { get; set; }
    }
}
