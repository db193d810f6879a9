/*
 * Payment payload with card identity, a sum, the value under bonuses_use, a code and the product
 * lines, each bound to a snake_case JSON key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SymeVo.Sydafen.DTOs;

public class PaymentInfo
{
    [JsonProperty("card_number")]
    public string CardNumber { get; set; }
    [JsonProperty("card_id")]
    public string CardId { get; set; }
    [JsonProperty("sum")]
    public decimal Sum { get; set; }
    [JsonProperty("bonuses_use")]
    public decimal BonusesUsed { get; set; }
    [JsonProperty("code")]
    public string Code { get; set; }
    [JsonProperty("products")]
    public List<Product> Products { get; set; }
}
