/*
 * Holds one card record that Newtonsoft.Json maps from snake_case keys: the card id, number, type
 * and registration date as text, plus nested user and loyalty objects.
 */
using SymeVo.Taldero.Models.DTOs;
using Newtonsoft.Json;
using SymeVo.Sydafen.Models.DTOs;

namespace SymeVo.Taldero.Models
{
    public class FxCardInfo
    {
        [JsonProperty("card_id")]
        public string CardId { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("register_date")]
        public string RegisterDate { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("loyalty")]
        public Loyalty Loyalty { get; set; }
    }
}
