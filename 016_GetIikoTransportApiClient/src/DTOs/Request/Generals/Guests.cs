using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Гости
    /// </summary>
    public class Guests
    {
        /// <summary>
        /// Количество гостей, должно быть >= 1 (не 0)
        /// </summary>
        [JsonProperty("count")]
        public int Count;
    }
}
