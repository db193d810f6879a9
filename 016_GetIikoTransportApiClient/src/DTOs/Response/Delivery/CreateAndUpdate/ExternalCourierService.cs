using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Внешняя служба доставки
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class ExternalCourierService
    {
        /// <summary>
        /// Id службы доставки
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        
        /// <summary>
        /// Наименование
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }
}
