namespace ObriRel.MarkingExternalOperation.Models.DTOs.BottleBeer
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// A dish of the marking service with its GTIN (bottled beer, or any dish with a GTIN).
    /// </summary>
    public class BottleBeerResponse
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("gtin")]
        public string Gtin { get; set; }
    }
}
