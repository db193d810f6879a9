/*
 * One payment line in a Waiter API payment-limits request: the payment type and its amount as a
 * double.
 */
using Newtonsoft.Json;

namespace SymeVo.QualityMark.WaiterApi.Models
{
    public class PaymentItem
    {
        [JsonProperty("PaymentType")]
        public PaymentType PaymentType { get; set; }

        [JsonProperty("Sum")]
        public double Sum { get; set; }
    }
}
