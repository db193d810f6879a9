/*
 * Deserialized reply that pairs a numeric salt identifier with the salt string.
 */
using Newtonsoft.Json;

namespace ObriRel.SyveTor.DTOs
{
    internal class SaltResponse
    {
        [JsonProperty("saltId")]
        public int SaltId { get; set; }

        [JsonProperty("salt")]
        public string Salt { get; set; }
    }
}
