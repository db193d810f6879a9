/*
 * JSON body that carries one card number under the key card_number for card lookups.
 */
using Newtonsoft.Json;

namespace SymeVo.Taldero.Models.DTOs
{
    public class CardRequest
    {
        [JsonProperty("card_number")]
        public string CardNum { get; set; }
        public CardRequest(string cardNum)
        {
            CardNum = cardNum;
        }
    }
}
