/*
 * Card identity, a sum and product lines bound to snake_case JSON keys; the products key fills the
 * property named Product.
 */
using Newtonsoft.Json;

namespace SymeVo.Sydafen.DTOs;

public class PaymentDiscount
{
    [JsonProperty("card_number")]
    public string CardNumber { get; set; }
    [JsonProperty("card_id")]
    public string CardId { get; set; }
    [JsonProperty("sum")]
    public decimal Sum { get; set; }
    [JsonProperty("products")]
    public System.Collections.Generic.List<Product> Product { get; set; }
}
