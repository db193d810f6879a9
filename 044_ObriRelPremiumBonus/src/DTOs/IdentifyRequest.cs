/*
 * Lookup request for buyer-info carrying a single identificator; ExternalId is left out of the
 * JSON while it is null, and nothing here sets it.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    internal class IdentifyRequest : Request
    {
        public IdentifyRequest(string identificator)
            : base("", "")
        {
            Identificator = identificator;
        }

        [JsonProperty("identificator")]
        public string Identificator { get; set; }

        [JsonProperty("external_id", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string ExternalId { get; set; }
    }
}
