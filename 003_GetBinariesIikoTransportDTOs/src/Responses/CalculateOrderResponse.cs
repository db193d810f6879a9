/*
 * Result of an order calculation. Loyalty program results and available payments are typed; both
 * warning lists stay untyped objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    /// <summary>
    /// Does not inherit Response, so no correlationId is read.
    /// </summary>
    public class CalculateOrderResponse
    {
        [JsonProperty(PropertyName = "loyaltyProgramResults")]
        public List<LoyaltyProgramResult> LoyaltyProgramResults { get; set; }


        [JsonProperty(PropertyName = "availablePayments")]
        public List<AvailablePayment> AvailablePayments { get; set; }


        [JsonProperty(PropertyName = "validationWarnings")]
        public List<object> ValidationWarnings { get; set; }


        /// <summary>
        /// The key is capital-W "Warnings". Json.NET falls back to case-insensitive matching when
        /// reading, so a lowercase key still maps.
        /// </summary>
        [JsonProperty(PropertyName = "Warnings")]
        public List<object> Warnings { get; set; }


    }
}
