using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Улица, aliases не используются
    /// </summary>
    public class Street
    {
        /// <summary>
        /// Id, необходимо всегда указывать
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        
        /// <summary>
        /// Наименование
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        
        /// <summary>
        /// Город, в котором расположена улица
        /// </summary>
        [JsonProperty("city")]
        public City City;
    }
}
