/*
 * Holds the payment requisites exchanged with the bank. Most fields are left to deserialization or
 * to callers. The constructor only builds the purpose-activation string from the merchant setting,
 * the current local date and the given operation type.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.BraroTor.DTOs
{
    /// <summary>
    /// Платежные реквизиты
    /// </summary>
    public class PaymentData
    {
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }

        [JsonProperty("recipientBank")]
        public string RecipientBank { get; set; }

        [JsonProperty("recipientBankBic")]
        public string RecipientBankBic { get; set; }

        [JsonProperty("recipientName")]
        public string RecipientName { get; set; }

        [JsonProperty("recipientAccount")]
        public string RecipientAccount { get; set; }

        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("settlementDate")]
        public string SettlementDate { get; set; }

        [JsonProperty("senderBank")]
        public string SenderBank { get; set; }

        [JsonProperty("senderBankBic")]
        public string SenderBankBic { get; set; }

        [JsonProperty("senderName")]
        public string SenderName { get; set; }

        [JsonProperty("senderAccount")]
        public string SenderAccount { get; set; }

        [JsonProperty("paymentPurpose")]
        public string PaymentPurpose { get; set; }

        [JsonProperty("paymentPurposeActivation")]
        public string PaymentPurposeActivation { get; set; }

        /// <summary>
        /// Json.NET calls this single constructor when deserializing and passes null for
        /// operationType, because no JSON property has that name. It then overwrites
        /// PaymentPurposeActivation if the JSON contains it.
        /// </summary>
        public PaymentData(string operationType)
        {
            PaymentPurposeActivation = GetPaymentPurposeActivation(operationType);
        }

        /// <summary>
        /// The date is taken when the object is built, using DateTime.Now in local time with
        /// literal dots. For example, merchant M1 and operation PAY give "MID:M1 DATE:dd.MM.yyyy
        /// OPER:PAY" with the day, month and four-digit year filled in.
        /// </summary>
        private string GetPaymentPurposeActivation(string operationType) => $"MID:{Properties.Settings.Default.MerchantId} DATE:{DateTime.Now:dd.MM.yyyy} OPER:{operationType}";
    }
}
