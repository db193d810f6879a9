/*
 * Maps a keg's JSON fields: a public GUID, a GTIN and a "cis" marking code; request building reads
 * the GTIN and "cis" from a dish's first tap.
 */
namespace ObriRel.MarkingExternalOperation.Models.DTOs.DraftBeer
{
    using System;
    using Newtonsoft.Json;

    public class Keg
    {
        [JsonProperty("publicId")]
        public Guid PublicId { get; set; }

        [JsonProperty("gtin")]
        public string Gtin { get; set; }
        
        [JsonProperty("cis")]
        public string Cis { get; set; }
    }
}
