/*
 * Payment-limits reply giving the bonus sum and the deposit sum as decimals.
 */
using Newtonsoft.Json;

namespace SymeVo.QualityMark.WaiterApi.Models
{
    public class PaymentLimitsResponse
    {
        [JsonProperty("BonusSum")]
        public decimal BonusSum { get; set; }

        [JsonProperty("DepositSum")]
        public decimal DepositSum { get; set; }
    }
}
