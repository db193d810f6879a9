using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Delivery.CreateAndUpdate
{
    /// <summary>
    /// Проблемы
    /// </summary>
    public class Problem
    {
        /// <summary>
        /// Наличие проблем
        /// </summary>
        [JsonProperty("hasProblem")]
        public bool HasProblem;
        
        /// <summary>
        /// Описание проблем, не используется
        /// </summary>
        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description;
    }
}
