/*
 * Calculation result: the payment type id and the maximum sum, with no hold id.
 */
using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class CalculateResult
    {
        [JsonProperty("paymentTypeId", Required = Required.Default)]
        public Guid PaymentTypeId { get; set; }

        [JsonProperty("maxSum", Required = Required.Default)]
        public int MaxSum { get; set; }
    }
}
