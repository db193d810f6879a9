/*
 * Holds, for one balance type, the earned and the spent bonus amounts as two separate decimals.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class BonusPointsChange
    {
        [JsonProperty("balanceType")]
        public BalanceType BalanceType { get; set; }

        [JsonProperty("earnedAmount")]
        public decimal EarnedAmount { get; set; }

        [JsonProperty("spentAmount")]
        public decimal SpentAmount { get; set; }
    }
}
