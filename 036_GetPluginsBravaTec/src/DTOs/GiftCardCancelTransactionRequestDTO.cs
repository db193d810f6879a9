/*
 * Request body that reverses an earlier gift card redemption, naming the card, the amount, and the
 * original transaction's reference code, batch number and approval code.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class GiftCardCancelTransactionRequestDTO
    {
        /// <summary>
        /// Argument order differs from property order: amount, reference code as int, batch number
        /// as string, approval code, then card number.
        /// </summary>
        public GiftCardCancelTransactionRequestDTO(decimal amount, int originalUniqueReferenceCode, string originalBatchNumber, string originalApprovalCode, string cardNumber)
        {
            OriginalApprovalCode = originalApprovalCode;
            CardNumber = cardNumber;
            Amount = amount;
            OriginalUniqueReferenceCode = originalUniqueReferenceCode;
            OriginalBatchNumber = originalBatchNumber;
        }

        /// <summary>
        /// Fixed status value; as a get-only property it is serialized but never set from JSON.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("status")]
        public string Status => "reverseredeem";

        [Newtonsoft.Json.JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("amount")]
        public decimal Amount { get; set; }

        [Newtonsoft.Json.JsonProperty("originalUniqueReferenceCode")]
        public int OriginalUniqueReferenceCode { get; set; }

        [Newtonsoft.Json.JsonProperty("originalBatchNumber")]
        public string OriginalBatchNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("originalApprovalCode")]
        public string OriginalApprovalCode { get; set; }
    }
}
