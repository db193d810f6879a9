namespace ObriRel.MarkingExternalOperation.Models.DTOs.DraftBeer
{
    using System;
    using Newtonsoft.Json;

    /// <summary>
    /// A draught dish: its id and the volume of one portion.
    /// </summary>
    public class Dish
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("volume")]
        public decimal? Volume { get; set; }
    }
}
