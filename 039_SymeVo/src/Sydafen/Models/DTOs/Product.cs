/*
 * Represents one product line in the JSON payment bodies, with an id, a title, a count and a unit
 * cost.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class Product
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("count")]
        public decimal Count { get; set; }

        /// <summary>
        /// The value is nullable, so an unset cost serializes as null under "unit_cost".
        /// </summary>
        [JsonProperty("unit_cost")]
        public decimal? Cost { get; set; }

        public Product() { }
    }
}
