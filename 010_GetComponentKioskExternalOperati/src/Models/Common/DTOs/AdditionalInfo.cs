/*
 * Links a payment result to an order id and a transaction id, written as orderId and
 * transactionId.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.DTOs
{
    public class AdditionalInfo
    {
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
        
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }
    }
}
