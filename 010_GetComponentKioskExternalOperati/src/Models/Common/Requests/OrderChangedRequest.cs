/*
 * Tells a plugin that an order id has changed to a new one, together with the user session and
 * payment system key. All four setters are public.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Requests
{
    public class OrderChangedRequest
    {
        public OrderChangedRequest(Guid orderId, Guid newOrderId, Guid userSession, string paymentSystemKey)
        {
            OrderId = orderId;
            NewOrderId = newOrderId;
            UserSession = userSession;
            PaymentSystemKey = paymentSystemKey;
        }
        
        [JsonProperty("orderId")]
        public Guid OrderId { get; set; }
        
        [JsonProperty("newOrderId")]
        public Guid NewOrderId { get; set; }
        
        [JsonProperty("userSession")]
        public Guid UserSession { get; set; }

        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; set; }
    }
}
