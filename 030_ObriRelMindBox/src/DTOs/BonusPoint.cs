/*
 * Bonus amount tied to a balance type. The parameterless constructor lets Newtonsoft.Json create
 * it, and the other sets both values at once.
 */
using Newtonsoft.Json;

namespace ObriRel.MindBox.DTOs
{
    public class BonusPoint
    {
        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("balanceType")]
        public BalanceType BalanceType { get; set; }

        public BonusPoint() { }

        public BonusPoint(BalanceType balanceType, decimal amountBonus)
        {
            Amount = amountBonus;
            BalanceType = balanceType;
        }
    }
}
