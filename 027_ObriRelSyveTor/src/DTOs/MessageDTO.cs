/*
 * A message with a type, a numeric code and text, in lowercase JSON names.
 */
using Newtonsoft.Json;

namespace ObriRel.SyveTor.DTOs
{
    internal class MessageDTO
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }
    }
}
