/*
 * Result of a hold authorization: payment type, validation string, points and their equivalent, a
 * maximum sum, a payment system key, messages and one display block.
 */
using System;
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    public class HoldAuthResponse : IMessagesResponse
    {
        [JsonProperty("messages")]
        public List<Message> Messages { get; set; } = new List<Message>();
        
        [JsonProperty("paymentTypeId")]
        public Guid PaymentTypeId { get; set; }
        
        [JsonProperty("extPaymentValidate")]
        public string ExtPaymentValidate { get; set; }
        
        [JsonProperty("points")]
        public int Points { get; set; }
        
        [JsonProperty("pointsEquiv")]
        public int PointsEquiv { get; set; }
        
        [JsonProperty("maxSum")]
        public int MaxSum { get; set; }
        
        [JsonProperty("paymentSystemKey")]
        public string PaymentSystemKey { get; set; }

        [JsonProperty("additionalInfo")]
        public AdditionalInfoViewModel AdditionalInfo { get; set; }
    }
}
