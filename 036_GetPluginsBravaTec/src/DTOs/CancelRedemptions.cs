/*
 * Redemption result of a cancellation: the cards involved, wallet number and balance, redeemed
 * amounts, batch number, transaction type and approval code.
 */
using System.Collections.Generic;

namespace Get.Plugins.BravaTec.DTOs
{
    public class CancelRedemptions
    {
        [Newtonsoft.Json.JsonProperty("cards")]
        public List<Card> Cards { get; set; }

        [Newtonsoft.Json.JsonProperty("walletNumber")]
        public string WalletNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("walletBalance")]
        public decimal WalletBalance { get; set; }

        /// <summary>
        /// This JSON key starts with a capital B, unlike its neighbours, and the attribute fixes
        /// exactly that key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("BillredeemedAmount")]
        public decimal BillredeemedAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("redeemedAmount")]
        public decimal RedeemedAmount { get; set; }

        [Newtonsoft.Json.JsonProperty("currentBatchNumber")]
        public int CurrentBatchNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("transactionType")] 
        public string TransactionType { get; set; }

        [Newtonsoft.Json.JsonProperty("approvalCode")] 
        public string ApprovalCode { get; set; }
    }
}
