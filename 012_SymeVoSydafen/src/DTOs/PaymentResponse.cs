/*
 * Reply figures read from JSON: discount sum, total sum and the value under max_bonuses_to_spent.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs;

public class PaymentResponse
{
    [JsonProperty("discount_sum")]
    public decimal DiscountSum { get; set; }

    [JsonProperty("total_sum")]
    public decimal TotalSum { get; set; }

    [JsonProperty("max_bonuses_to_spent")]
    public decimal BonusesToSpent { get; set; }
}
