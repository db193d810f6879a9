/*
 * Maps a JSON draught beer reply holding a dish and its taps; request building reads only the
 * first tap.
 */
namespace ObriRel.MarkingExternalOperation.Models.DTOs.DraftBeer
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class DraftBeerResponse
    {
        [JsonProperty("dish")]
        public Dish Dish { get; set; }

        [JsonProperty("taps")]
        public List<Tap> Taps { get; set; }
    }
}
