/*
 * Gift card redemption response: card details plus the inherited response fields.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class GiftCardTransactionResponseDTO : ResponseDTO
    {
        [Newtonsoft.Json.JsonProperty("prepaidCardDetails")]
        public PrepaidCardDetails PrepaidCardDetails { get; set; }
    }
}
