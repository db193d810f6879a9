/*
 * Gift card payload: inherited ids plus CVV and amount, both kept as strings.
 */
using Newtonsoft.Json;
using static ObriRel.MindBox.MindBoxPlugin;

namespace ObriRel.MindBox.DTOs
{
    public class GiftCard : EntityIdContainer
    {
        [JsonProperty("cvv")]
        public string Cvv { get; set; }

        [JsonProperty("amount")]
        public string Amount { get; set; }
    }
}
