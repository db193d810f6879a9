using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    /// <summary>
    /// Null members are skipped. Both fields are value types, so they are always written, including
    /// a count of 0 and false.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class GuestsInfo
    {
        /// <summary>
        /// Количество гостей
        /// </summary>
        [JsonProperty("count")]
        public int Count;
        /// <summary>
        /// Разделять счет между гостями (true) или нет(false)
        /// </summary>
        [JsonProperty("splitBetweenPersons")]
        public bool SplitBetweenPersons;
    }
}
