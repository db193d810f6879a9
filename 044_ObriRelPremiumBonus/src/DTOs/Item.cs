/*
 * Turns an order line, either a plain product or a compound item, into the line format sent to the
 * loyalty service. Each constructor totals the line price including non-deleted modifiers, copies
 * the quantity and sums the discounts applied to that line. It also tags the line with its product
 * category and records the product group chain from the root down. The chain comes from walking
 * parent groups upward and then reversing the list.
 */
namespace ObriRel.PremiumBonus.DTOs
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Resto.Front.Api;
    using Resto.Front.Api.Data.Assortment;
    using Resto.Front.Api.Data.Orders;

    internal class Item
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("external_item_id")]
        public Guid ExternalItemId { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }

        [JsonProperty("discount")]
        public decimal Discount { get; set; }

        /// <summary>
        /// Every line is sent with type product, including compound items.
        /// </summary>
        [JsonProperty("type")]
        public string Type => "product";

        [JsonProperty("groups")]
        public List<string> Groups { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }

        /// <summary>
        /// Compound items use their primary component's product here. Groups are collected nearest
        /// first and then reversed: a product in Drinks under Menu gives Drinks, Menu, returned as
        /// Menu, Drinks. A product whose group has no parent gives an empty list.
        /// </summary>
        private List<string> FillGroupsHierarchyForOrderItem(IOrderRootItem orderRootItem)
        {
            var groups = new List<string>();
            try
            {
                var parentProductGroup = orderRootItem is IOrderProductItem productItem
                    ? productItem.Product.TryGetParent()
                    : orderRootItem is IOrderCompoundItem compoundItem
                    ? compoundItem.PrimaryComponent.Product.TryGetParent()
                    : null;

                if (parentProductGroup != null)
                {
                    groups.Add(parentProductGroup.Name);
                    GetParentGroups(parentProductGroup, groups);
                }
            }
            catch (Exception ex)
            {
                // Errors from the product tree are logged with this method's name and rethrown, so
                // the Item constructor fails too.
                PluginContext.Log.Error($@"Got {ex.GetType()} in {nameof(FillGroupsHierarchyForOrderItem)}", ex);
                throw;
            }

            if (groups.Any())
            {
                groups.Reverse();
            }
            return groups;
        }

        /// <summary>
        /// Appends ancestors nearest first by recursion until TryGetParent returns null, so the
        /// recursion depth equals the group nesting.
        /// </summary>
        private void GetParentGroups(IProductGroup currentProductGroup, List<string> groupsNames)
        {
            var parentGroup = currentProductGroup.TryGetParent();
            if (parentGroup is null)
            {
                return;
            }
            groupsNames.Add(parentGroup.Name);
            GetParentGroups(parentGroup, groupsNames);
        }

        internal Item(IOrderProductItem productItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
        {
            ExternalItemId = productItem.Product.Id;
            Name = productItem.Product.Name;
            // Line total is the item's result sum plus the result sums of modifiers not marked
            // deleted, e.g. 200 plus modifiers of 30 and a deleted 20 gives 230.
            Amount = productItem.ResultSum + productItem.AssignedModifiers.Where(m => !m.Deleted).Sum(m => m.ResultSum);
            // Fractional amounts such as weighed goods are kept as they are, so 0.5 stays 0.5.
            Quantity = productItem.Amount;
            // Collects this line's value from every applied discount's per-item map, e.g. two
            // discounts giving it 10 and 5 yield 15; with none the sum is 0.
            Discount = appliedDiscounts.Where(x => x.DiscountSumByOrderItemId.ContainsKey(productItem.Id))
                .SelectMany(y => y.DiscountSumByOrderItemId).Where(z => z.Key == productItem.Id).Sum(x => x.Value);
            Tags = new List<string>();
            // A missing or blank category leaves Tags empty rather than null.
            if (!string.IsNullOrWhiteSpace(productItem.Product.Category?.Name))
                Tags.Add(productItem.Product.Category.Name);
            Groups = FillGroupsHierarchyForOrderItem(productItem);
        }

        internal Item(IOrderCompoundItem compoundItem, IReadOnlyList<IAppliedDiscountItem> appliedDiscounts)
        {
            ExternalItemId = compoundItem.PrimaryComponent.Product.Id;
            Name = compoundItem.PrimaryComponent.Product.Name;
            // Adds the primary component with its live modifiers, the secondary component if there
            // is one (0 otherwise), and the common modifiers of the whole compound item.
            Amount = compoundItem.PrimaryComponent.ResultSum
                + compoundItem.PrimaryComponent.Modifiers.Where(m => !m.Deleted).Sum(m => m.ResultSum)
                + (compoundItem.SecondaryComponent?.ResultSum ?? 0)
                + compoundItem.CommonModifiers.Where(m => !m.Deleted).Sum(m => m.ResultSum);
            Quantity = compoundItem.Amount;
            Discount = appliedDiscounts.Where(x => x.DiscountSumByOrderItemId.ContainsKey(compoundItem.Id))
                .SelectMany(y => y.DiscountSumByOrderItemId).Where(z => z.Key == compoundItem.Id).Sum(x => x.Value);
            Tags = new List<string>();
            if (!string.IsNullOrWhiteSpace(compoundItem.PrimaryComponent.Product.Category?.Name))
                Tags.Add(compoundItem.PrimaryComponent.Product.Category.Name);
            Groups = FillGroupsHierarchyForOrderItem(compoundItem);
        }
    }
}
