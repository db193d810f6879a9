using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Concept the order belongs to, as identified by id, name and code.
    /// </summary>
    public class Conception
    {
        /// <summary>
        /// ID концепции
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Название концепции
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        /// <summary>
        /// Код концепции
        /// </summary>
        [JsonProperty("code")]
        public string Code;
    }
}
