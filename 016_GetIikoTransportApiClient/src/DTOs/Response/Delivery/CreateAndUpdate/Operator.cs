using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Информация об операторе
    /// </summary>
    public class Operator
    {
        /// <summary>
        /// Id, необходимо всегда указывать
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        
        /// <summary>
        /// Наименование, не используется
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        
        /// <summary>
        /// Телефон оператора, не используется
        /// </summary>
        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone;
    }
}
