/*
 * Balance query for a gift card by number, with an optional PIN and tracking id.
 */
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    public class GiftCardBalanceRequestDTO
    {
        public GiftCardBalanceRequestDTO(string cardNumber, string cardPin = null, string cardTrackingId = null)
        {
            CardPin = cardPin;
            CardNumber = cardNumber;
            CardTrackingId = cardTrackingId;
        }

        [Newtonsoft.Json.JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        /// <summary>
        /// A null PIN or tracking id is left out of the JSON entirely rather than sent as null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cardPin", NullValueHandling = NullValueHandling.Ignore)]
        public string CardPin { get; set; }

        [Newtonsoft.Json.JsonProperty("cardTrackingId", NullValueHandling = NullValueHandling.Ignore)]
        public string CardTrackingId { get; set; }
    }
}
