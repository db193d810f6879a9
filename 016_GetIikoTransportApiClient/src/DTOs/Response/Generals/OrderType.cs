using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Order type; OrderServiceType selects the processing logic and holds one of the string values
    /// listed below.
    /// </summary>
    public class OrderType
    {
        /// <summary>
        /// Идентификатор типа
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Название типа
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        /// <summary>
        /// Тип заказа с точки зрения обработки в системе. Определяет логику обработки заказа.
        /// DeliveryByCourier - Доставка курьером
        /// DeliveryByProvider - Доставка через службу доставки
        /// OnlineOrder - Интернет-заказ ресторану
        /// Common - Другие типы заказов
        /// </summary>
        [JsonProperty("orderServiceType")]
        public string OrderServiceType;
    }
}
