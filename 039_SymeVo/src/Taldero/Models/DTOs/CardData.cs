/*
 * JSON model with the same five keys as the first five in Loyalty, except that
 * current_loyalty_level is an int here, so a non-numeric level cannot deserialize into this type.
 */
using Newtonsoft.Json;
namespace SymeVo.Taldero.Models.DTOs {
    public class CardData {
        [JsonProperty(PropertyName = "current_loyalty_name")]
        public string CurrentLoyaltyName { get; set; }
        [JsonProperty(PropertyName = "current_loyalty_level")]
        public int CurrentLoyaltyLevel { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "bonus_percent")]
        public int BonusPercent { get; set; }
        [JsonProperty(PropertyName = "bonuses_all")]
        public int Bonuses { get; set; }
    }
}
