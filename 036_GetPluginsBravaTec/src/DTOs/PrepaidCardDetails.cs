/*
 * Card state returned by gift card balance and redemption calls: number, amounts, approval code,
 * expiry, status, batch and transaction details.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class PrepaidCardDetails
    {
        [Newtonsoft.Json.JsonProperty("cardNumber")]
        public string CardNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("amount")]
        public decimal Amount { get; set; }

        [Newtonsoft.Json.JsonProperty("approvalCode")]
        public string ApprovalCode { get; set; }

        /// <summary>
        /// Several keys here use irregular casing, such as Adjustmentamount, CardcurrencySymbol and
        /// Transactionamount; each attribute fixes the exact key.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Adjustmentamount")]
        public decimal Adjustmentamount { get; set; }

        /// <summary>
        /// Expiry and activation date stay as strings, so no date parsing happens on
        /// deserialization.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cardExpiry")]
        public string CardExpiry { get; set; }

        [Newtonsoft.Json.JsonProperty("corporateName")]
        public string CorporateName { get; set; }

        [Newtonsoft.Json.JsonProperty("notes")]
        public string Notes { get; set; }

        [Newtonsoft.Json.JsonProperty("currencySymbol")]
        public string CurrencySymbol { get; set; }

        [Newtonsoft.Json.JsonProperty("cardStatus")]
        public string CardStatus { get; set; }

        [Newtonsoft.Json.JsonProperty("CardcurrencySymbol")]
        public string CardcurrencySymbol { get; set; }

        [Newtonsoft.Json.JsonProperty("activationDate")]
        public string ActivationDate { get; set; }

        /// <summary>
        /// CardType and RecentTransactions are untyped, so Newtonsoft fills them with whatever JSON
        /// structure arrives, and callers must inspect it at run time.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("cardType")]
        public object CardType { get; set; }

        [Newtonsoft.Json.JsonProperty("currentBatchNumber")]
        public int CurrentBatchNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("transactionType")]
        public string TransactionType { get; set; }

        [Newtonsoft.Json.JsonProperty("recentTransactions")]
        public object RecentTransactions { get; set; }

        [Newtonsoft.Json.JsonProperty("Transactionamount")]
        public decimal Transactionamount { get; set; }

        [Newtonsoft.Json.JsonProperty("convertedamount")]
        public decimal Convertedamount { get; set; }
    }
}
