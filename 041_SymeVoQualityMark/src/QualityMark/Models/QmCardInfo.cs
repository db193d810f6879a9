using Newtonsoft.Json;

namespace SymeVo.QualityMark.QualityMark.Models
{
    /// <summary>
    /// A guest's card as the loyalty server returns it (cards, cards/by_number); the discount
    /// percent is filled from the discount call. Kept in the card cache and in the order's
    /// external data.
    /// </summary>
    public class QmCardInfo
    {
        [JsonProperty("id")]
        public int CardId { get; set; }

        [JsonProperty("number")]
        public string CardNumber { get; set; }

        [JsonProperty("full_name")]
        public string ClientFullName { get; set; }

        [JsonProperty("percent")]
        public int DiscountPercent { get; set; }
    }
}
