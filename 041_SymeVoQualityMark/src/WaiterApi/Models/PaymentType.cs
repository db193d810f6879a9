/*
 * Waiter API JSON shapes for a user wallet (id, name, balance) and a payment type (id, numeric
 * kind, name). Property names match the JSON keys exactly.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.QualityMark.WaiterApi.Models
{
    public class UserWallet
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Balance")]
        public decimal Balance { get; set; }
    }
    public class PaymentType
    {
        [JsonProperty("Id")]
        public Guid Id { get; set; }

        [JsonProperty("Kind")]
        public int Kind { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }
    }
}
