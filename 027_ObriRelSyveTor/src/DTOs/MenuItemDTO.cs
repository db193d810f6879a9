/*
 * Maps order lines, their modifiers and bare products to the menu items sent to the loyalty
 * service. Product and compound lines have two forms each. One works out the line's discounts from
 * the order's applied discounts. The other takes a list already built by the caller and uses an
 * empty list for null. Compound lines take number, name and price from their primary component but
 * quantity from the compound line itself. Modifier and product entries leave Modifiers and
 * Discounts null, so those JSON keys are left out for them.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;

namespace ObriRel.SyveTor.DTOs
{
    internal class MenuItemDTO
    {
        public MenuItemDTO()
        {
        }

        public MenuItemDTO(IOrderProductItem productItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
        {
            ItemNumber = productItem.Product.Number;
            Title = productItem.Product.Name;
            Price = productItem.Price;
            // The cast drops any fractional part, so an amount of 2.5 is sent as quantity 2.
            Quantity = (int)productItem.Amount;
            Modifiers = new List<MenuItemDTO>();
            Discounts = new List<DiscountDTO>();
            foreach (var modifier in productItem.AssignedModifiers)
            {
                Modifiers.Add(new MenuItemDTO(modifier));
            }
            // Only applied discounts with an entry for this line are kept.
            var itemDiscounts = appliedDiscounts
                .Where(x => x.DiscountSumByOrderItemId.ContainsKey(productItem.Id));
            foreach (var discount in itemDiscounts)
            {
                // The value is the sum of the entries keyed by this line's id. A discount mapping
                // {this line: 15, another line: 5} gives Value 15.
                Discounts.Add(new DiscountDTO(discount.Discount, discount.DiscountSumByOrderItemId.Where(x => x.Key == productItem.Id).Sum(x => x.Value)));
            }
        }

        public MenuItemDTO(IOrderProductItem productItem, List<DiscountDTO> productItemDiscounts)
        {
            ItemNumber = productItem.Product.Number;
            Title = productItem.Product.Name;
            Price = productItem.Price;
            Quantity = (int)productItem.Amount;
            Modifiers = new List<MenuItemDTO>();
            // A missing discount list, as from a failed lookup in OrderDTO, becomes an empty list,
            // so "discounts" is still written as [].
            Discounts = productItemDiscounts ?? new List<DiscountDTO>();
            foreach (var modifier in productItem.AssignedModifiers)
            {
                Modifiers.Add(new MenuItemDTO(modifier));
            }
        }

        public MenuItemDTO(IOrderCompoundItem compoundItem, List<DiscountDTO> compoundItemDiscounts)
        {
            ItemNumber = compoundItem.PrimaryComponent.Product.Number;
            Title = compoundItem.PrimaryComponent.Product.Name;
            Price = compoundItem.PrimaryComponent.Price;
            Quantity = (int)compoundItem.Amount;
            Modifiers = new List<MenuItemDTO>();
            Discounts = compoundItemDiscounts ?? new List<DiscountDTO>();
            // Only the common modifiers of the compound line are mapped.
            foreach (var modifier in compoundItem.CommonModifiers)
            {
                Modifiers.Add(new MenuItemDTO(modifier));
            }
        }

        public MenuItemDTO(IOrderCompoundItem compoundItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
        {
            ItemNumber = compoundItem.PrimaryComponent.Product.Number;
            Title = compoundItem.PrimaryComponent.Product.Name;
            Price = compoundItem.PrimaryComponent.Price;
            Quantity = (int)compoundItem.Amount;
            Modifiers = new List<MenuItemDTO>();
            Discounts = new List<DiscountDTO>();
            foreach (var modifier in compoundItem.CommonModifiers)
            {
                Modifiers.Add(new MenuItemDTO(modifier));
            }
            // The discount lookup here uses the id of the compound line, not that of its primary
            // component.
            var itemDiscounts = appliedDiscounts
                .Where(x => x.DiscountSumByOrderItemId.ContainsKey(compoundItem.Id));
            foreach (var discount in itemDiscounts)
            {
                Discounts.Add(new DiscountDTO(discount.Discount, discount.DiscountSumByOrderItemId.Where(x => x.Key == compoundItem.Id).Sum(x => x.Value)));
            }
        }

        /// <summary>
        /// Modifiers and Discounts stay null here, so nested modifiers have no such keys in the
        /// JSON.
        /// </summary>
        public MenuItemDTO(IOrderModifierItem modifierItem)
        {
            ItemNumber = modifierItem.Product.Number;
            Title = modifierItem.Product.Name;
            Price = modifierItem.Price;
            Quantity = (int)modifierItem.Amount;
        }

        public MenuItemDTO(IProduct product)
        {
            ItemNumber = product.Number;
            Title = product.Name;
            Price = product.Price;
            // A bare product has no order amount, so it counts as one unit.
            Quantity = 1;
        }

        [JsonProperty("itemId")]
        public string ItemNumber { get; set; }       

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("quantity")]
        public int Quantity { get; set; }

        [JsonProperty("modifiers", NullValueHandling = NullValueHandling.Ignore)]
        public List<MenuItemDTO> Modifiers { get; set; }

        [JsonProperty("discounts", NullValueHandling = NullValueHandling.Ignore)]
        public List<DiscountDTO> Discounts { get; set; }
    }
}
