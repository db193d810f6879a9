/*
 * Maps a redemption result onto typed properties: the cards involved as Card entries, wallet and
 * invoice identifiers, redeemed amounts and wallet balance as decimals, and the batch number,
 * transaction type and approval code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Plugins.BravaTec.DTOs
{
    public class Redemptions
    {
        [JsonProperty("cards")]
        public List<Card> Cards { get; set; }

        [JsonProperty("walletNumber")]
        public string WalletNumber { get; set; }

        [JsonProperty("walletBalance")]
        public decimal WalletBalance { get; set; }

        [JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }

        /// <summary>
        /// This JSON key starts with a capital letter, unlike the other keys.
        /// </summary>
        [JsonProperty("BillredeemedAmount")]
        public decimal BillredeemedAmount { get; set; }

        [JsonProperty("redeemedAmount")]
        public decimal RedeemedAmount { get; set; }

        [JsonProperty("currentBatchNumber")]
        public int CurrentBatchNumber { get; set; }

        [JsonProperty("transactionType")]
        public string TransactionType { get; set; }

        [JsonProperty("approvalCode")]
        public string ApprovalCode { get; set; }
    }
}
