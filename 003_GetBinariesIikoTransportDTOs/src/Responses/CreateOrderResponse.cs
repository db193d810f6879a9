/*
 * Order-creation reply holding an OrderInfo under "orderInfo" and the inherited correlation id.
 */
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class CreateOrderResponse : Response
    {
        [JsonProperty(PropertyName = "orderInfo")]
        public OrderInfo OrderInfo { get; set; }
    }
}
