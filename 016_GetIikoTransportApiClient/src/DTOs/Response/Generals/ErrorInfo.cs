/*
 * Holds the error block for a failed order creation, read through OrderInfo.ErrorInfo.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Generals
{
    public class ErrorInfo
    {
        /// <summary>
        /// Строка - код ошибки
        /// </summary>
        [JsonProperty("code")]
        public string Code;
        /// <summary>
        /// Текст сообщения об ошибке
        /// </summary>
        [JsonProperty("message", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Message;
        /// <summary>
        /// Free-text details; like Message, it is left out of serialized output when null.
        /// </summary>
        [JsonProperty("description", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public string Description;
        /// <summary>
        /// Typed as object, so Json.NET fills it with whatever JSON shape arrives, such as a
        /// JObject for a nested object.
        /// </summary>
        [JsonProperty("additionalData", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        public object AdditionalData;
    }
}
