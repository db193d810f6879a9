/*
 * Holds one applied-promotion entry as Newtonsoft.Json maps it, with each property bound to the
 * JSON key in its attribute and the nested objects read as their own classes.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class AppliedPromotion
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("promotion")]
        public Promotion Promotion { get; set; }

        [JsonProperty("groupingKey")]
        public string GroupingKey { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("balanceType")]
        public BalanceType BalanceType { get; set; }

        [JsonProperty("spentBonusPointsAmount")]
        public decimal SpentBonusPointsAmount { get; set; }
    }
}
