using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Short removal-type reference inside a deletion method. A separate, fuller RemovalType exists
    /// for the dictionary list.
    /// </summary>
    public class RemovalType
    {
        /// <summary>
        /// Id типа удаления
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Имя типа удаления
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }
}
