/*
 * Authorization hold result that inherits one additional-info entry. It adds the payment system
 * key, a validation string, points and their equivalent, a whole-number maximum sum and the
 * payment type id.
 */
using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class AuthHoldResult : AdditionalInfosResult
    {
        [JsonProperty("paymentSystemKey", Required = Required.Default)]
        public string PaymentSystemKey { get; set; }

        /// <summary>
        /// The JSON name extPaymentValidate differs in case from the property name.
        /// </summary>
        [JsonProperty("extPaymentValidate", Required = Required.Default)]
        public string ExtPaymentvalidate { get; set; }
        
        [JsonProperty("points", Required = Required.Default)]
        public int Points { get; set; }
        
        [JsonProperty("pointsEquiv", Required = Required.Default)]
        public int PointsEquiv { get; set; }

        [JsonProperty("maxSum", Required = Required.Default)]
        public int MaxSum { get; set; }
        
        /// <summary>
        /// When the JSON omits this field, it stays Guid.Empty.
        /// </summary>
        [JsonProperty("paymentTypeId", Required = Required.Default)]
        public Guid PaymentTypeId { get; set; }
    }
}
