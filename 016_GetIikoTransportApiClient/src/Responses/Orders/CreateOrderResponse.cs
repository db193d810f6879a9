using Get.IikoTransportApiClient.DTOs.Response.Orders.CreateOrder;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses.Orders
{
    // Класс ответов на запрос создания заказа (доставки, самовывоза и бронирования столиков)
    public class CreateOrderResponse : Response
    {
        /// <summary>
        /// Stays null when the response has no "orderInfo" key.
        /// </summary>
        [JsonProperty("orderInfo")]
        public CommonOrderInfo OrderInfo; // Информация о создаваемом заказе (доставки, самовывоза и бронирования столиков)
    }
}
