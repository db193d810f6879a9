/*
 * Request body for cancelling a wallet transaction, naming the earlier transaction by its batch
 * number, unique reference code and approval code, along with the transaction key.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class BlueWalletCancelTransactionRequestDTO
    {
        [Newtonsoft.Json.JsonProperty("transactionKey")]
        public string TransactionKey { get; set; }

        [Newtonsoft.Json.JsonProperty("originalBatchNumber")]
        public int OriginalBatchNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("originalUniqueReferenceCode")]
        public string OriginalUniqueReferenceCode { get; set; }

        [Newtonsoft.Json.JsonProperty("originalApprovalCode")]
        public string OriginalApprovalCode { get; set; }
    }
}
