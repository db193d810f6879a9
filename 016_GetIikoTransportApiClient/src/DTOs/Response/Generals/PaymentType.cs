using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Short payment-type reference used inside orders and tips.
    /// </summary>
    public class PaymentType
    {
        /// <summary>
        /// Идентификатор платежного типа
        /// </summary>
        [JsonProperty("id")]
        public Guid Id;
        /// <summary>
        /// Название платежного типа
        /// </summary>
        [JsonProperty("name")]
        public string Name;
        /// <summary>
        /// Вид платежного типа
        /// </summary>
        [JsonProperty("kind")]
        public string Kind;
    }
}
