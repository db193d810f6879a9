/*
 * Builds one discount entry, with its id, an "amount" or "percent" type and a value, from the
 * front API's discount objects.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using System;

namespace ObriRel.SyveTor.DTOs
{
    internal class DiscountDTO
    {
        internal DiscountDTO()
        {
        }
        internal DiscountDTO(IDiscountItem discountItem, decimal sum)
        {
            DiscountId = discountItem.DiscountType.Id.ToString();
            // Only the flexible-sum flag decides the type here. An item discount is "percent"
            // unless that flag is set.
            Type = discountItem.DiscountType.DiscountByFlexibleSum ? "amount" : "percent";
            Value = sum;
        }

        internal DiscountDTO(IAppliedDiscountItem discount)
        {
            DiscountId = discount.Discount.DiscountType.Id.ToString();
            // Rounding discounts always count as "amount", whatever the flexible-sum flag says.
            Type = discount.Discount.DiscountType.DiscountByFlexibleSum || discount.IsRounding
                ? "amount" : "percent";
            Value = discount.DiscountSum;
        }

        [JsonProperty("discountId")]
        public string DiscountId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public decimal Value { get; set; }
    }
}
