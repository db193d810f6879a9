/*
 * Payment-limits request body carrying a client id and that client's payment items, each a payment
 * type with a sum.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SymeVo.QualityMark.WaiterApi.Models
{
    public class PaymentLimitsExternal
    {
        [JsonProperty("ClientId")] 
        public string ClientId { get; set; }

        [JsonProperty("PaymentItems")] 
        public IList<PaymentItem> PaymentItems { get; set; }
    }
}
