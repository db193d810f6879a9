using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.MarketingSources
{
    /// <summary>
    /// Маркетинговый источник
    /// </summary>
    public class MarketingSource
    {
        /// <summary>
        /// Идентификатор маркетингового источника
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;

        /// <summary>
        /// Идентификатор ресторана
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId;

        /// <summary>
        /// Имя маркетингового источника
        /// </summary>
        [JsonProperty("name")]
        public string Name;

        /// <summary>
        /// Номер внешней ревизии
        /// </summary>
        [JsonProperty("externalRevision")]
        public long? ExternalRevision; 

        /// <summary>
        /// Флаг, что запись удалена
        /// </summary>
        [JsonProperty("isDeleted")] 
        public bool? IsDeleted;

        /// <summary>
        /// Список разрешенных iikoCard источников
        /// </summary>
        [JsonProperty("attachedSources")]
        public List<string> AttachedSources;
    }
}
