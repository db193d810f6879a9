using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Discount type as it appears inside an order: id and name only.
    /// </summary>
    public class DiscountType
    {
        /// <summary>
        /// Идентификатор скидки
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Название скидки
        /// </summary>
        [JsonProperty("name")]
        public string Name;
    }
}
