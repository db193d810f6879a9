/*
 * Holds a warning's code, error code and message as strings, read from JSON keys that start with a
 * capital letter.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.Menu.ComboInformation
{
    public class Warning
    {
        [JsonProperty("Code")]
        public string Code { get; set; }

        [JsonProperty("ErrorCode")]
        public string ErrorCode { get; set; }

        [JsonProperty("Message")]
        public string Message { get; set; }
    }
}
