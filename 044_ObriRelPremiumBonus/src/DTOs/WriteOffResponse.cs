/*
 * Reply to a write-off request, adding balance, write-off limit, discount totals, items and
 * precheck print text to the base success fields.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    internal class WriteOffResponse : Response
    {
        [JsonProperty("balance")]
        public decimal Balance { get; set; }

        [JsonProperty("write_off_available")]
        public decimal WriteOffAvailable { get; set; }

        [JsonProperty("total_discount_external")]
        public decimal TotalDiscountExternal { get; set; }

        [JsonProperty("total_discount_premiumbonus")]
        public decimal TotalDiscountPremiumbonus { get; set; }

        /// <summary>
        /// This is typed as object, so Newtonsoft leaves the items as an untyped JSON token.
        /// </summary>
        [JsonProperty("items")]
        public object Items { get; set; }

        [JsonProperty("print_on_precheck")]
        public string PrintOnPrecheck { get; set; }
    }
}
