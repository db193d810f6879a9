using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.Addresses
{
    /// <summary>
    /// Улица
    /// </summary>
    public class Street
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
        /// Уникальный идентификатор данной улицы в IikoMap, полученный от iiko.Directory
        /// </summary>
        [JsonProperty("classifierId", NullValueHandling = NullValueHandling.Ignore)]
        public string ClassifierId;

        /// <summary>
        /// Признак удаления
        /// </summary>
        [JsonProperty("isDeleted")]
        public bool IsDeleted;
    }
}
