using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace SymeVo.FensaRix.DTOs
{
    /// <summary> Item structure, related to the product in the order. </summary>
    public class Item
    {
        [JsonProperty("ProductId")]
        public string ProductId;

        [JsonProperty("ProductName")]
        public string ProductName;

        [JsonProperty("Price")]
        public decimal Price;

        [JsonProperty("PriceWithDiscount")]
        public decimal PriceWithDiscount;

        [JsonProperty("Amount")]
        public decimal Amount;

        /// <summary> Parsing IOrderItemBase elements. </summary>
        /// <param name="productItem"> IOrderProductItem	Represents simple product order entity. </param>
        /// <param name="appliedDiscounts">List of applied discounts (based on discount percentage)</param>
        internal Item(IOrderProductItem productItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
        {
            // discounted price of each position
            var resultSum = productItem.ResultSum; 

            var resultModifiersSum = 0m;
            // Adds the list prices of modifiers that are not deleted and have a positive cost.
            // Like the loop below, a null AssignedModifiers counts as no modifiers.
            var price = productItem.Price +
                        (productItem.AssignedModifiers?.Where(m => !m.Deleted && m.Cost > 0).Sum(s => s.Price) ?? 0);

            foreach (var modifier in productItem.AssignedModifiers?.Where(m => !m.Deleted && m.Cost > 0) ??
                                     new List<IOrderModifierItem>())
                resultModifiersSum += modifier.ResultSum;

            // Discounted unit price. For example, ResultSum 180 plus modifier sums 20 with Amount
            // 2 gives 100. An Amount of zero throws DivideByZeroException.
            var priceWithDiscount = (resultSum + resultModifiersSum) / productItem.Amount;

            ProductId = productItem.Product.Id.ToString();
            ProductName = productItem.Product.Name;
            Amount = productItem.Amount;
            // Rounding happens only after the division, so the per-unit value keeps its full
            // precision until this point.
            Price = Math.Round(price, 2);
            PriceWithDiscount = Math.Round(priceWithDiscount, 2);
        }

        /// <summary> Parsing IOrderItemBase elements. </summary>
        /// <param name="compoundItem"> Represents order composite item </param>
        /// <param name="appliedDiscounts">List of applied discounts (based on discount percentage)</param>
        internal Item(IOrderCompoundItem compoundItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts) 
        {
            // discounted price of each position
            var resultSum = compoundItem.PrimaryComponent.ResultSum; 

            var resultModifiersSum = 0m;
            // A null CommonModifiers counts as no modifiers, leaving the primary component's price.
            var price = compoundItem.PrimaryComponent.Price +
                        (compoundItem.CommonModifiers?.Where(m => !m.Deleted && m.Cost > 0).Sum(s => s.Price) ?? 0);
            
            foreach (var modifier in compoundItem.CommonModifiers?.Where(m => !m.Deleted && m.Cost > 0) ??
                                     new List<IOrderModifierItem>())
                resultModifiersSum += modifier.ResultSum;

            // Only the primary component and the common modifiers are counted; other components
            // are left out. An Amount of zero throws.
            var priceWithDiscount = (resultSum + resultModifiersSum) / compoundItem.Amount;

            ProductId = compoundItem.PrimaryComponent.Product.Id.ToString();
            ProductName = compoundItem.PrimaryComponent.Product.Name;
            Amount = compoundItem.Amount;
            Price = Math.Round(price, 2);
            PriceWithDiscount = Math.Round(priceWithDiscount, 2);
        }

        /// <summary> Write-off information item constructor. </summary>
        /// <param name="orderServiceItem"> IOrderServiceItem Represents simple service order entity. </param>
        /// <param name="appliedDiscounts">List of applied discounts (based on discount percentage)</param>
        internal Item(IOrderServiceItem orderServiceItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
        {
          
            // A service is sent as a single unit. Its total ResultSum is used as the discounted
            // price and its Cost as the list price.
            var priceWithDiscount = orderServiceItem.ResultSum;
            var price = orderServiceItem.Cost;

            ProductId = orderServiceItem.Service.Id.ToString();
            ProductName = orderServiceItem.Service.Name;
            Amount = 1;
            Price = Math.Round(price, 2);
            PriceWithDiscount = Math.Round(priceWithDiscount, 2);
        }
    }
}
