using Get.IikoTransportApiClient.DTOs.Response.Generals;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Информация о заказе
    /// </summary>
    public class DeliveryOrderInfo : OrderInfo
    {
        /// <summary>
        /// Заказ созданный на доставку
        /// </summary>
        [JsonProperty("order", NullValueHandling = NullValueHandling.Ignore)]
        public DeliveryOrder DeliveryOrder;
    }
}
