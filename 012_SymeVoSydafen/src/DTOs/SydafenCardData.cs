/*
 * Deserialization target for card data, mapping snake_case JSON keys to properties; the integer
 * properties stay 0 when a key is absent.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs
{
    public class SydafenCardData
    {
        [JsonProperty("current_loyalty_name")]
        public string CurrentLoyaltyName { get; set; }

        [JsonProperty("current_loyalty_level")]
        public int CurrentLoyaltyLevel { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("bonus_percent")]
        public int BonusPercent { get; set; }

        [JsonProperty("bonuses_all")]
        public int Bonuses { get; set; }
    }
}
