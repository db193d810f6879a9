/*
 * Check-in result that carries only the transport order id.
 */
using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class CheckinResult
    {
        [JsonProperty("transportOrderId", Required = Required.Default)]
        public Guid TransportOrderId { get; set; }
    }
}
