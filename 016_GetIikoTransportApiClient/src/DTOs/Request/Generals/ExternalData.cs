using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Внешние данные
    /// </summary>
    public class ExternalData
    {
        /// <summary>
        /// Ключ, не используется
        /// </summary>
        [JsonProperty("key")]
        public string Key;
        
        /// <summary>
        /// Значение, не используется
        /// </summary>
        [JsonProperty("value")]
        public string Value;
        
        /// <summary>
        /// Публичные данные, не используется
        /// </summary>
        [JsonProperty("isPublic")]
        public bool IsPublic;
    }
}
