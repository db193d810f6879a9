namespace ObriRel.MarkingExternalOperation.Models.DTOs.DraftBeer
{
    using Newtonsoft.Json;

    /// <summary>
    /// A tap the dish is poured from, with the keg connected to it.
    /// </summary>
    public class Tap
    {
        [JsonProperty("keg")]
        public Keg Keg { get; set; }
    }
}
