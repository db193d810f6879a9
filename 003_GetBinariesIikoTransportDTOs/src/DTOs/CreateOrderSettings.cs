/*
 * Holds one optional timeout for order creation, sent as JSON.
 */
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    public class CreateOrderSettings
    {
        [JsonProperty("transportToFrontTimeout")]
        public int? TransportToFrontTimeout { get; set; }
    }
}
