/*
 * Converts one order item into a cart line with a title, comment, unit price, line total and
 * whole-number quantity, using one constructor per item kind. For product and compound items, the
 * unit price adds modifier costs before dividing by the amount. The total adds modifier result
 * sums to the item's own result sum.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using System;
using System.Linq;

namespace SymeVo.QualityMark.QualityMark.Models
{
    public class QmProduct
    {
        public QmProduct() { }
        public QmProduct(IOrderProductItem item) {
            // A null modifier list counts as zero in both sums.
            var modifiersCostSum = item.AssignedModifiers == null
                ? decimal.Zero
                : item.AssignedModifiers.Sum(x => x.Cost);
            var resultSumModifiersSum = item.AssignedModifiers == null
                ? decimal.Zero
                : item.AssignedModifiers.Sum(x => x.ResultSum);

            Name = item.Product.Name;
            Comment = item.Comment != null ? item.Comment.Comment : string.Empty;
            // Modifier costs are folded in before dividing: cost 100 with modifiers 5 and amount 3
            // gives 35. A zero amount makes this division throw.
            Price = (item.Cost + modifiersCostSum) / item.Amount;
            // Rounds to three places and then to two, both away from zero. For example, 3.3333
            // becomes 3.333 and then 3.33, and 2.0049 becomes 2.005 and then 2.01.
            Price = Math.Round(Math.Round(Price, 3, MidpointRounding.AwayFromZero),2,MidpointRounding.AwayFromZero);
            ResultSum = resultSumModifiersSum + item.ResultSum;
            // The cast truncates, so an amount of 2.7 reports 2 and an amount of 0.5 reports 1.
            // The quantity is never zero.
            Quantity = (int)item.Amount == 0 ? 1 : (int)item.Amount;
        }
        public QmProduct(IOrderCompoundItem item)
        {
            // Either component, or its modifier list, may be absent, and a missing one adds zero.
            var modifiersCostSumPrimary = item.PrimaryComponent == null || item.PrimaryComponent.Modifiers == null
                ? decimal.Zero
                : item.PrimaryComponent.Modifiers.Sum(x => x.Cost);
            var modifiersCostSumSecondary = item.SecondaryComponent == null || item.SecondaryComponent.Modifiers == null
                ? decimal.Zero
                : item.SecondaryComponent.Modifiers.Sum(x => x.Cost);
            var resultSumModifiersSumPrimary = item.PrimaryComponent == null || item.PrimaryComponent.Modifiers == null
                ? decimal.Zero
                : item.PrimaryComponent.Modifiers.Sum(x => x.ResultSum);
            var resultSumModifiersSumSecondary = item.SecondaryComponent == null || item.SecondaryComponent.Modifiers == null
                ? decimal.Zero
                : item.SecondaryComponent.Modifiers.Sum(x => x.ResultSum);

            // The title joins both component names with " | ". With only a secondary component,
            // the title begins with the separator.
            var titleFallback = (item.PrimaryComponent != null ? item.PrimaryComponent.Product.Name : "") + (item.SecondaryComponent != null ? " | " + item.SecondaryComponent.Product.Name : "");
            Name = titleFallback;
            Comment = item.Comment != null ? item.Comment.Comment : string.Empty;
            // Uses the same per-unit formula as product items, summing both components and their
            // modifiers before dividing by the amount, then applying the same two-step rounding.
            Price = ((item.PrimaryComponent != null ? item.PrimaryComponent.Cost : decimal.Zero) + (item.SecondaryComponent != null ? item.SecondaryComponent.Cost : decimal.Zero) + modifiersCostSumPrimary + modifiersCostSumSecondary) / item.Amount;
            Price = Math.Round(Math.Round(Price, 3, MidpointRounding.AwayFromZero), 2, MidpointRounding.AwayFromZero);
            ResultSum = resultSumModifiersSumPrimary + resultSumModifiersSumSecondary + (item.PrimaryComponent != null ? item.PrimaryComponent.ResultSum : decimal.Zero) + (item.SecondaryComponent != null ? item.SecondaryComponent.ResultSum : decimal.Zero);
            Quantity = (int)item.Amount == 0 ? 1 : (int)item.Amount;
        }
        /// <summary>
        /// Service lines take the cost as the price without dividing by the amount, have an empty
        /// comment and always report quantity 1.
        /// </summary>
        public QmProduct(IOrderServiceItem item)
        {
            Name = item.Service.Name;
            Comment = string.Empty;
            Price = item.Cost;
            Price = Math.Round(Math.Round(Price, 3, MidpointRounding.AwayFromZero), 2, MidpointRounding.AwayFromZero);
            ResultSum = item.ResultSum;
            Quantity = 1;
        }

        [JsonProperty("title")]
        public string Name { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("total")]
        public decimal ResultSum { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }
    }
}
