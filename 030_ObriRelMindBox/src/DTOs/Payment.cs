/*
 * One payment entry of an order: type, id, a decimal amount, and a CVV kept as a string.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.MindBox.DTOs
{
    public class Payment
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("cvv")]
        public string Cvv { get; set; }
    }
}
