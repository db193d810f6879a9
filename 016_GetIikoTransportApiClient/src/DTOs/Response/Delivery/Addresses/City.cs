using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.Addresses
{
    /// <summary>
    /// Город
    /// </summary>
    public class City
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
        
        /// <summary>
        /// Уникальный идентификатор данного города в IikoMap, полученный от iiko.Directory
        /// </summary>
        [JsonProperty("classifierId", NullValueHandling = NullValueHandling.Ignore)]
        public string ClassifierId;
        
        /// <summary>
        /// Дополнительная информация по городу, не используется
        /// </summary>
        [JsonProperty("additionalInfo", NullValueHandling = NullValueHandling.Ignore)]
        public string AdditionalInfo;
    }
}
