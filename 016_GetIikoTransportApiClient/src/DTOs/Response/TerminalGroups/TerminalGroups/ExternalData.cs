/*
 * Holds one key/value pair of external data, both read as plain strings.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.TerminalGroups.TerminalGroups
{
    public class ExternalData
    {
        [JsonProperty("key")]
        public string Key;
        [JsonProperty("value")]
        public string Value;
    }
}
