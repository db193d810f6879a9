/*
 * Result of a payment hold: approved sum, receipt, order and transaction link, transaction RRN and
 * messages.
 */
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    public class HoldPaymentResponse : IMessagesResponse
    {
        /// <summary>
        /// Json.NET uses this empty constructor and then fills the settable properties; the other
        /// constructor is for building a response in code.
        /// </summary>
        public HoldPaymentResponse()
        {
        }

        public HoldPaymentResponse(string paymentSystemKey, int approvedSum, Receipt receipt,
            AdditionalInfo additionalInfo, TransactionData transactionData)
        {
            PaymentSystemKey = paymentSystemKey;
            ApprovedSum = approvedSum;
            Receipt = receipt;
            AdditionalInfo = additionalInfo;
            TransactionData = transactionData;
        }
        
        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; set; }
        
        [JsonProperty("approvedSum")]
        public int ApprovedSum { get; set; }
        
        [JsonProperty("receipt")]
        public Receipt Receipt { get; set; }

        /// <summary>
        /// This is the AdditionalInfo DTO with order and transaction ids, not the
        /// AdditionalInfoViewModel display block used by HoldAuthResponse.
        /// </summary>
        [JsonProperty("additionalInfo")]
        public AdditionalInfo AdditionalInfo { get; set; }
        
        [JsonProperty("transactionData")]
        public TransactionData TransactionData { get; set; }
        
        [JsonProperty("messages")]
        public List<Message> Messages { get; set; } = new List<Message>();
    }
}
