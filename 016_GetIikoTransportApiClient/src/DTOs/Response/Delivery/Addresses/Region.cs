using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.Addresses
{
    /// <summary>
    /// Регион
    /// </summary>
    public class Region
    {
        /// <summary>
        /// Id
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        
        /// <summary>
        /// Наименование
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        
        /// <summary>
        /// Служебный параметр
        /// </summary>
        [JsonProperty("externalRevision", NullValueHandling = NullValueHandling.Ignore)]
        public long? ExternalRevision;
        
        /// <summary>
        /// Признак удаления
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted;
    }
}
