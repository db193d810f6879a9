/*
 * Maps the orderInfo object of the reply onto a DeliveryOrderInfo and adds it to the members
 * inherited from Response.
 */
using Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.Delivery.CreateAndUpdate
{
    public class CreateDeliveryResponse : Response
    {
        /// <summary>
        /// Информация об обработке заказа
        /// </summary>
        [JsonProperty("orderInfo")]
        public DeliveryOrderInfo OrderInfo;

    }
}
