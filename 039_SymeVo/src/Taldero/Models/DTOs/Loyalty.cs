/*
 * JSON model of a card's loyalty state, nested under CardInfo.Loyalty; the handler shows Bonuses,
 * BonusPercent and DiscountPercent in notifications and quotes DiscountPercent after it applies an
 * order discount.
 */
using Newtonsoft.Json;
namespace SymeVo.Taldero.Models.DTOs {
    public class Loyalty {
        [JsonProperty(PropertyName = "current_loyalty_name")]
        public string CurrentName { get; set; }
        /// <summary>
        /// The current_loyalty_level key binds to LoyaltyName here and is kept as a string.
        /// </summary>
        [JsonProperty(PropertyName = "current_loyalty_level")]
        public string LoyaltyName { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "bonus_percent")]
        public int BonusPercent { get; set; }
        [JsonProperty(PropertyName = "bonuses_all")]
        public int Bonuses { get; set; }
        [JsonProperty(PropertyName = "discount_percent")]
        public int DiscountPercent { get; set; }
        [JsonProperty(PropertyName = "chop_elements")]
        public int ChopElements { get; set; }
        [JsonProperty(PropertyName = "chop_elements_to_complete")]
        public int ChopElementsToComplete { get; set; }
        [JsonProperty(PropertyName = "completed")]
        public bool IsCompleted { get; set; }
    }
}
