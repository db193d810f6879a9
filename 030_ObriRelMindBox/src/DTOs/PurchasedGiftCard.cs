/*
 * Pairs a gift card with its line, serialized as the JSON giftCard and line fields.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{

    public class PurchasedGiftCard
    {
        [JsonProperty("giftCard")]
        public GiftCard GiftCard { get; set; }

        [JsonProperty("line")]
        public Line Line { get; set; }
    }
}
