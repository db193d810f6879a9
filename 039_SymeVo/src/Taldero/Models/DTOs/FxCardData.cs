/*
 * Card status returned by the bonus GET endpoint. Json.NET maps the snake_case keys onto these
 * properties, for example bonuses_all onto Bonuses, and numeric keys absent from the response stay
 * zero.
 */
using System;
using Newtonsoft.Json;

namespace SymeVo.Taldero.Models.DTOs
{
    public class FxCardData
    {
        [JsonProperty("current_loyalty_name")]
        public string CurrentLoyaltyName { get; set; }

        [JsonProperty("current_loyalty_level")]
        public int CurrentLoyaltyLevel { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("bonus_percent")]
        public int BonusPercent { get; set; }

        /// <summary>
        /// Bonuses.
        /// </summary>
        [JsonProperty("bonuses_all")]
        public int Bonuses { get; set; }
    }
}
