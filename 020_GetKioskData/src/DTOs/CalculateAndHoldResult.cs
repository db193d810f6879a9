/*
 * Calculate-and-hold result: the payment type, the hold transaction id and a whole-number maximum
 * sum.
 */
using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class CalculateAndHoldResult
    {
        [JsonProperty("paymentTypeId", Required = Required.Default)]
        public Guid PaymentTypeId { get; set; }

        [JsonProperty("holdTransactionId", Required = Required.Default)]
        public string HoldTransactionId { get; set; }

        [JsonProperty("maxSum", Required = Required.Default)]
        public int MaxSum { get; set; }
    }
}
