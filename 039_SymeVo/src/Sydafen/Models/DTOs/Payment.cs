/*
 * Declares the JSON shapes for payment requests and responses. PaymentDiscount and PaymentInfo
 * carry a card, a sum and a list of Product lines, and PaymentInfo adds the bonuses to use and a
 * code. PaymentResponse reads back the discount, the total and the maximum bonuses.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class PaymentDiscount
    {
        [JsonProperty("card_number")]
        public string CardNumber { get; set; }

        [JsonProperty("card_id")]
        public string CardId { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }

        /// <summary>
        /// The property is singular, but it holds the whole "products" list.
        /// </summary>
        [JsonProperty("products")]
        public List<Product> Product { get; set; }
    }

    public class PaymentInfo
    {
        [JsonProperty("card_number")]
        public string CardNumber { get; set; }

        [JsonProperty("card_id")]
        public string CardId { get; set; }

        [JsonProperty("sum")]
        public decimal Sum { get; set; }

        /// <summary>
        /// This maps the JSON key "bonuses_use", which differs from the property name.
        /// </summary>
        [JsonProperty("bonuses_use")]
        public decimal BonusesUsed { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("products")]
        public List<Product> Products { get; set; }
    }

    public class PaymentResponse
    {
        [JsonProperty("discount_sum")]
        public decimal DiscountSum { get; set; }

        [JsonProperty("total_sum")]
        public decimal TotalSum { get; set; }

        /// <summary>
        /// The JSON key "max_bonuses_to_spent" feeds this property, whose name drops the "max_"
        /// part.
        /// </summary>
        [JsonProperty("max_bonuses_to_spent")]
        public decimal BonusesToSpent { get; set; }
    }
}
