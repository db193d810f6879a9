/*
 * An error entry in a reply, holding a code and a value.
 */
using Newtonsoft.Json;

namespace SymeVo.RalreRex.DTOs
{
    internal class ResponseError
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
