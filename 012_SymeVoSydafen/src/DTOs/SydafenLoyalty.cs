/*
 * Loyalty status read from JSON: level names, type, bonus and discount percents, bonus balance,
 * and progress counters with a completion flag.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs;

public class SydafenLoyalty
{
    /// <summary>
    /// The JSON key current_loyalty_name fills CurrentName, while current_loyalty_level fills
    /// LoyaltyName.
    /// </summary>
    [JsonProperty("current_loyalty_name")]
    public string CurrentName { get; set; }

    [JsonProperty("current_loyalty_level")]
    public string LoyaltyName { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("bonus_percent")]
    public int BonusPercent { get; set; }

    [JsonProperty("bonuses_all")]
    public int Bonuses { get; set; }

    [JsonProperty("discount_percent")]
    public int DiscountPercent { get; set; }

    [JsonProperty("chop_elements")]
    public int ChopElements { get; set; }

    [JsonProperty("chop_elements_to_complete")]
    public int ChopElementsToComplete { get; set; }

    [JsonProperty("completed")]
    public bool IsCompleted { get; set; }
}
