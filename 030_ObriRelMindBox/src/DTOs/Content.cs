/*
 * One content item with a type, a message text, a promotion and possible discounts, each nested
 * object mapped by its own class.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class Content
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("promotion")]
        public Promotion Promotion { get; set; }

        [JsonProperty("possibleDiscounts")]
        public PossibleDiscounts PossibleDiscounts { get; set; }
    }
}
