/*
 * Describes one dish in a kiosk cart, with its size, amount, price, flags, modifiers and fiscal
 * data, in the JSON names its attributes give. Equality is defined by content, so two separately
 * built dishes with the same product, size, amount and modifier set compare equal. This lets LINQ
 * and hashed collections merge or find matching dishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.KioskData.Enums;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// Блюдо корзины киоска
    /// </summary>
    public class NewOrderRequestDish : IEquatable<NewOrderRequestDish>
    {
        public NewOrderRequestDish()
        {
        }

        public NewOrderRequestDish(Guid productId, Guid? orderRootItemToChangeId, Guid? iikoOrderItemId, Guid? size,
            decimal amount, decimal price, List<DishBehaviorFlag> behaviorFlags, List<NewOrderRequestGroupModifier> modifiers,
            FiscalData fiscalData)
        {
            ProductId = productId;
            OrderRootItemToChangeId = orderRootItemToChangeId;
            IikoOrderItemId = iikoOrderItemId;
            Size = size;
            Amount = amount;
            Price = price;
            // Null lists are replaced with empty ones, so code built through this constructor can
            // iterate without null checks.
            BehaviorFlags = behaviorFlags ?? new List<DishBehaviorFlag>();
            GroupModifiers = modifiers ?? new List<NewOrderRequestGroupModifier>();
            FiscalData = fiscalData;
        }

        [JsonProperty("productId")]
        public Guid ProductId { get; set; }

        [JsonProperty("size")]
        public Guid? Size { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("orderRootItemToChangeId")]
        public Guid? OrderRootItemToChangeId { get; set; }

        [JsonProperty("iikoOrderItemId")]
        public Guid? IikoOrderItemId { get; set; }

        [JsonProperty("kioskItemId")]
        public Guid? KioskItemId { get; set; }

        /// <summary>
        /// The initializers cover the parameterless path, but an explicit "behaviorFlags": null in
        /// the JSON still sets null.
        /// </summary>
        [JsonProperty("behaviorFlags")]
        public List<DishBehaviorFlag> BehaviorFlags { get; set; } = new List<DishBehaviorFlag>();

        [JsonProperty("groupModifiers")]
        public List<NewOrderRequestGroupModifier> GroupModifiers { get; set; } = new List<NewOrderRequestGroupModifier>();

        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        [JsonProperty("fiscalData")]
        public FiscalData FiscalData { get; set; }

        /// <summary>
        /// Same product, size, amount and modifiers (group, product, amount); ids and prices are not compared.
        /// </summary>
        public bool Equals(NewOrderRequestDish other)
        {
            if (other == null) return false;
            // Modifiers are sorted by product id only, and OrderBy is stable. Two modifiers of the
            // same product in different groups therefore stay in input order, and the same pair
            // listed in swapped order makes the lists unequal.
            var mine = (GroupModifiers ?? new List<NewOrderRequestGroupModifier>()).Select(m => (m.GroupId, m.ProductId, m.Amount)).OrderBy(m => m.ProductId).ToList();
            var theirs = (other.GroupModifiers ?? new List<NewOrderRequestGroupModifier>()).Select(m => (m.GroupId, m.ProductId, m.Amount)).OrderBy(m => m.ProductId).ToList();
            // Two null sizes count as equal; KioskItemId, Barcode, BehaviorFlags and FiscalData
            // take no part.
            return ProductId == other.ProductId && Size == other.Size && Amount == other.Amount && mine.SequenceEqual(theirs);
        }

        /// <summary>
        /// An object of another type becomes null through the as cast and compares unequal.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as NewOrderRequestDish);

        /// <summary>
        /// Uses only fields that Equals also requires to match, so equal dishes always share a
        /// hash; dishes differing only in amount or modifiers collide but stay unequal.
        /// </summary>
        public override int GetHashCode() => ProductId.GetHashCode() ^ (Size?.GetHashCode() ?? 0);
    }
}
