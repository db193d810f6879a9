/*
 * JSON shape of one balance for a system name and balance type, holding total, available and
 * blocked amounts as decimals.
 */
using Newtonsoft.Json;


namespace ObriRel.MindBox.DTOs
{
    public class Balance
    {
        [JsonProperty("systemName")]
        public string SystemName { get; set; }

        [JsonProperty("balanceType")]
        public BalanceType BalanceType { get; set; }

        [JsonProperty("total")]
        public decimal Total { get; set; }

        [JsonProperty("available")]
        public decimal Available { get; set; }

        [JsonProperty("blocked")]
        public decimal Blocked { get; set; }
    }
}
