/*
 * Request with an external payment id and pass for an order under a payment system key. Unlike
 * most requests here, its setters are public, and since it has no parameterless constructor,
 * Json.NET builds it through this one.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Requests
{
    public class HoldAuthRequest
    {
        public HoldAuthRequest(string extPaymentId, string extPaymentPass, string paymentSystemKey, Guid orderId)
        {
            ExtPaymentId = extPaymentId;
            ExtPaymentPass = extPaymentPass;
            PaymentSystemKey = paymentSystemKey;
            OrderId = orderId;
        }
        
        [JsonProperty("extPaymentId")]
        public string ExtPaymentId { get; set; }
        
        [JsonProperty("extPaymentPass")]
        public string ExtPaymentPass { get; set; }
        
        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; set; }
        
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
    }
}
