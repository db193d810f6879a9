/*
 * Request body that serializes a card number under the JSON key card_number.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs
{
    public class CardRequest
    {
        [JsonProperty("card_number")] public string CardNum { get; set; }

        public CardRequest(string cardNum)
        {
            CardNum = cardNum;
        }
    }
}
