/*
 * Maps a category's sku, integer id and name from JSON keys through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class Category
    {
        [JsonProperty("sku")]
        public string Sku { get; set; }
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
