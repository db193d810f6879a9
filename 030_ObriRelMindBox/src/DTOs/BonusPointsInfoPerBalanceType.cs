/*
 * Bonus figures for one balance type: the current Balance, the amount available and the amount
 * spent for the current order, and a status string.
 */
using Newtonsoft.Json;


namespace ObriRel.MindBox.DTOs
{
    public class BonusPointsInfoPerBalanceType
    {
        [JsonProperty("availableAmountForCurrentOrder")]
        public decimal AvailableAmountForCurrentOrder { get; set; }

        [JsonProperty("balance")]
        public Balance Balance { get; set; }

        [JsonProperty("balanceType")]
        public BalanceType BalanceType { get; set; }

        [JsonProperty("spentAmountForCurrentOrder")]
        public decimal SpentAmountForCurrentOrder { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
