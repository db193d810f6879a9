/*
 * One order line in the loyalty JSON; product, status and promotion references are bare id
 * containers. OrderInfo fills base price, quantity, line number, product, status and requested
 * promotions, and the remaining fields are set only through JSON.
 */
using Newtonsoft.Json;
using Resto.Front.Api.UI;
using System.Collections.Generic;
using System.Reactive;
using static ObriRel.MindBox.MindBoxPlugin;

namespace ObriRel.MindBox.DTOs
{
    public class Line : EntityIdContainer
    {
        [JsonProperty("product")]
        public EntityIdContainer Product { get; set; }

        [JsonProperty("status")]
        public EntityIdContainer Status { get; set; }

        [JsonProperty("requestedPromotions")]
        public List<RequestedPromotion> RequestedPromotions { get; set; }

        [JsonProperty("lineId")]
        public string LineId { get; set; }

        [JsonProperty("giftCard")]
        public GiftCard GiftCard { get; set; }

        [JsonProperty("basePricePerItem")]
        public decimal BasePricePerItem { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("lineNumber")]
        public int LineNumber { get; set; }

        /// <summary>
        /// Ignore drops the field when it is 0, so an unset discounted price is not sent.
        /// </summary>
        [JsonProperty("discountedPriceOfLine", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public decimal DiscountedPriceOfLine { get; set; }

        [JsonProperty("appliedPromotions")]
        public List<AppliedPromotion> AppliedPromotions { get; set; }

    }
}
