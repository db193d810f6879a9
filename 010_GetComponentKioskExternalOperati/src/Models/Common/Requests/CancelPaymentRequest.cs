/*
 * Request to cancel a payment for an order, carrying the hold payment response as a plain string.
 * Private setters fix both values at construction.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Requests
{
    public class CancelPaymentRequest
    {
        public CancelPaymentRequest(Guid orderId, string holdPaymentResponse)
        {
            OrderId = orderId;
            HoldPaymentResponse = holdPaymentResponse;
        }
        
        [JsonProperty("orderId")]
        public Guid OrderId { get; private set; }
        
        [JsonProperty("holdPaymentResponse")]
        public string HoldPaymentResponse { get; private set; }
    }
}
