/*
 * Request for a payment sum on an order, tied to a customer, a wallet, a user session and a
 * payment system key. Private setters fix all six values once it is built, and serialization reads
 * them through the public getters.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Requests
{
    public class HoldPaymentRequest
    {
        public HoldPaymentRequest(string customerId, Guid orderId, int paymentSum, string walletId, Guid userSession, string paymentSystemKey)
        {
            CustomerId = customerId;
            OrderId = orderId;
            PaymentSum = paymentSum;
            WalletId = walletId;
            UserSession = userSession;
            PaymentSystemKey = paymentSystemKey;
        }
        
        [JsonProperty("customerId")]
        public string CustomerId { get; private set; }
        
        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }
        
        /// <summary>
        /// An int, so this field cannot express a fractional amount.
        /// </summary>
        [JsonProperty("paymentSum")]
        public int PaymentSum { get; private set; }
        
        [JsonProperty("walletId")]
        public string WalletId { get; private set; }
        
        [JsonProperty("userSession")]
        public Guid UserSession { get; private set; }
        
        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; private set; }
    }
}
