/*
 * Reads a customer's loyalty status from JSON, including the level names, bonus and discount
 * percents, the bonus balance and progress counters.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class SydafenLoyalty
    {
        /// <summary>
        /// Property names do not follow the keys: CurrentName reads "current_loyalty_name", while
        /// LoyaltyName reads "current_loyalty_level".
        /// </summary>
        [JsonProperty("current_loyalty_name")]
        public string CurrentName { get; set; }

        [JsonProperty("current_loyalty_level")]
        public string LoyaltyName { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("bonus_percent")]
        public int BonusPercent { get; set; }

        /// <summary>
        /// The whole "bonuses_all" balance is read into an int.
        /// </summary>
        [JsonProperty("bonuses_all")]
        public int Bonuses { get; set; }

        [JsonProperty("discount_percent")]
        public int DiscountPercent { get; set; }

        [JsonProperty("chop_elements")]
        public int ChopElements { get; set; }

        [JsonProperty("chop_elements_to_complete")]
        public int ChopElementsToComplete { get; set; }

        [JsonProperty("completed")]
        public bool IsCompleted { get; set; }

        public SydafenLoyalty() { }
    }

}
