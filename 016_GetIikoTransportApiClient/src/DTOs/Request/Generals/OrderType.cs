using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Тип заказа
    /// </summary>
    public class OrderType
    {
        /// <summary>
        /// Id
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }
        
        /// <summary>
        /// Наименование
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        
        /// <summary>
        /// Тип доставки/самовывоза
        /// </summary>
        [JsonProperty("orderServiceType")] 
        public string OrderServiceType { get; set; }
    }
}
