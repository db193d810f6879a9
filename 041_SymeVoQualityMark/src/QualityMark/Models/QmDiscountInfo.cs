/*
 * Discount data returned for one card. QMApiClient.GetCardInfo copies only its percent onto the
 * card info.
 */
using Newtonsoft.Json;

namespace SymeVo.QualityMark.QualityMark.Models
{
    public class QmDiscountInfo
    {
        [JsonProperty("id")]
        public int CardId { get; set; }

        [JsonProperty("level")]
        public string DiscountLevel { get; set; }

        [JsonProperty("percent")]
        public int DiscountPercent { get; set; }
    }
}
