/*
 * Reply shape with a boolean result and a boolean data field, mapped from JSON.
 */
using Newtonsoft.Json;

namespace SymeVo.Plugin.Talbetia.ApiClient.Models
{
    public class IikoBarClosedOrReturnOrderResp
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("data")]
        public bool Data { get; set; }
    }
}
