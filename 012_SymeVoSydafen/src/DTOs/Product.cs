/*
 * One product line for JSON: id, title, count and a unit_cost that stays null unless set.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs;

public class Product
{
    [JsonProperty("id")]
    public string Id { get; set; }
    [JsonProperty("title")]
    public string Title { get; set; }
    [JsonProperty("count")]
    public decimal Count { get; set; }
    [JsonProperty("unit_cost")]
    public decimal? Cost { get; set; } = null;
}
