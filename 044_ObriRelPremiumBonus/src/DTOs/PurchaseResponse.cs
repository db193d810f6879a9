/*
 * Reply of the purchase endpoint, holding the totals and balance computed by the loyalty service.
 * ExternalPurchaseId is read as a string although the request sends a Guid. Items is typed as
 * object, so whatever JSON shape arrives is kept without a fixed model.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using Newtonsoft.Json;

    internal class PurchaseResponse : Response
    {
        /// <summary>
        /// Uses the same JSON name as the id that CancelPurchaseRequest sends.
        /// </summary>
        [JsonProperty("purchase_id")]
        public string PurchaseId { get; set; }

        [JsonProperty("external_purchase_id")]
        public string ExternalPurchaseId { get; set; }

        [JsonProperty("purchase_amount")]
        public decimal PurchaseAmount { get; set; }

        [JsonProperty("payment_amount")]
        public decimal PaymentAmount { get; set; }

        [JsonProperty("total_write_off_bonus")]
        public decimal TotalWriteOffBonus { get; set; }

        [JsonProperty("total_write_on_bonus")]
        public decimal TotalWriteOnBonus { get; set; }

        [JsonProperty("total_discount_external")]
        public decimal TotalDiscountExternal { get; set; }

        [JsonProperty("total_discount_premiumbonus")]
        public decimal TotalDiscountPremiumbonus { get; set; }

        [JsonProperty("balance")]
        public decimal Balance { get; set; }

        [JsonProperty("items")]
        public object Items { get; set; }

        [JsonProperty("print_on_check")]
        public string PrintOnCheck { get; set; }

        [JsonProperty("purchase_status")]
        public string PurchaseStatus { get; set; }
    }
}
