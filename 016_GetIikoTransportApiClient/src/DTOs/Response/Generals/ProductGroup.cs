using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Reference to a modifier group by id and name.
    /// </summary>
    public class ProductGroup
    {
        /// <summary>
        /// Идентификатор группы
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Название группы
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }
}
