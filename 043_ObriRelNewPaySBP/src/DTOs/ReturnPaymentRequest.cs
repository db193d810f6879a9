/*
 * Refund request body carrying only the sale token; CancelPaymentRequest reuses it unchanged.
 */
namespace ObriRel.NewPaySBP.DTOs
{
    using Newtonsoft.Json;

    internal class ReturnPaymentRequest
    {
        public ReturnPaymentRequest(string saleToken)
        {
            SaleToken = saleToken;
        }

        [JsonProperty("sale_token")]
        public string SaleToken { get; set; }
    }
}
