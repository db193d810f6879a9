/*
 * Carries one topic subscription for a point of contact; IsSubscribed is a string in the JSON, not
 * a bool.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class Subscription
    {
        [JsonProperty("pointOfContact")]
        public string PointOfContact { get; set; }

        [JsonProperty("topic")]
        public string Topic { get; set; }

        [JsonProperty("isSubscribed")]
        public string IsSubscribed { get; set; }
    }
}
