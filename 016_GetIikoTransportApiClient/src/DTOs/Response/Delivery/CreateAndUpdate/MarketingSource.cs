using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Информация об источнике рекламы (если есть)
    /// </summary>
    public class MarketingSource
    {
        /// <summary>
        /// Id Источника рекламы, необходимо всегда указывать
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        
        /// <summary>
        /// Наименование Источника рекламы, не используется
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }
}
