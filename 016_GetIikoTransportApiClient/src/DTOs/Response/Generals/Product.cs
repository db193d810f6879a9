using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Reference to a dish by id and name, used by both items and modifiers.
    /// </summary>
    public class Product
    {
        /// <summary>
        /// Идентификатор блюда
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Название блюда
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }
}
