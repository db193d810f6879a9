/*
 * Newtonsoft.Json binds a card record's snake_case keys to these properties; the handler reads
 * Type, Number, User.Fio and Loyalty from it after looking a card up by its number.
 */
using SymeVo.Taldero.Models.DTOs;
using Newtonsoft.Json;
using System;
namespace SymeVo.Taldero.Models {
    public class CardInfo {
        [JsonProperty(PropertyName = "card_id")]
        public string CardId { get; set; }
        [JsonProperty(PropertyName = "number")]
        public string Number { get; set; }
        /// <summary>
        /// The handler compares this text with "CHOP", "DISCOUNT", "BONUS" and "BONUS_DISCOUNT".
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "register_date")]
        public string RegisterDate { get; set; }
        [JsonProperty(PropertyName = "user")]
        public User User { get; set; }
        [JsonProperty(PropertyName = "loyalty")]
        public Loyalty Loyalty { get; set; }
    }
}
