/*
 * Manually entered card data: card type, card number, transaction info text and authorization
 * reference code, all held as strings.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class ManualCardDto
    {
        [Newtonsoft.Json.JsonProperty("cardType")]
        public string CardType { get; set; }

        [Newtonsoft.Json.JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("transactionInfo")]
        public string TransactionInfo { get; set; }

        [Newtonsoft.Json.JsonProperty("authorizationReferenceCode ")]
        public string AuthorizationReferenceCode { get; set; }
    }
}
