using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Short tips-type reference inside an order tip.
    /// </summary>
    public class TipsType
    {
        /// <summary>
        /// Идентификатор суммы чаевых
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Название суммы чаевых
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }
}
