/*
 * Represents an order line, modifier or component, and nests OrderItem for the product, the
 * modifiers and the components. The two copy constructors turn an item read back from an order
 * into a slimmer one for a creation request. ProductId and ProductGroupId are lifted from the
 * nested Product and ProductGroup. Modifiers and the primary component are copied recursively, and
 * every other read-back field is nulled so it drops out of the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class OrderItem
    {
        [JsonProperty("productId")]
        public Guid? ProductId { get; set; }
        [JsonProperty("id")]
        public Guid? Id { get; set; }
        /// <summary>
        /// Product is read as a nested OrderItem; the copy constructors use only its Id, which
        /// becomes ProductId.
        /// </summary>
        [JsonProperty("product")]
        public OrderItem? Product { get; set; }
        [JsonProperty("modifiers")]
        public List<OrderItem>? Modifiers { get; set; }
        [JsonProperty("price")]
        public decimal? Price { get; set; }
        [JsonProperty("positionId")]
        public Guid? PositionId { get; set; }
        [JsonProperty("primaryComponent")]
        public OrderItem? PrimaryComponent { get; set; }
        [JsonProperty("secondaryComponent")]
        public OrderItem? SecondaryComponent { get; set; }
        [JsonProperty("commonModifiers")]
        public List<OrderItem>? CommonModifiers { get; set; }
        [JsonProperty("type")]
        public string? Type { get; set; }
        [JsonProperty("amount")]
        public decimal? Amount { get; set; }
        [JsonProperty("sum")]
        public decimal? Sum { get; set; }
        [JsonProperty("productGroupId")]
        public Guid? ProductGroupId { get; set; }
        [JsonProperty("productGroup")]
        public ProductGroup? ProductGroup { get; set; }
        [JsonProperty("productSizeId")]
        public Guid? ProductSizeId { get; set; }
        [JsonProperty("comboInformation")]
        public ComboInformation? ComboInformation { get; set; }
        [JsonProperty("comment")]
        public string? Comment { get; set; }
        [JsonProperty("deleted")]
        public DeletedInfo? Deleted { get; set; }

        public OrderItem() 
        { 

        }

        /// <summary>
        /// Used for combo items, where the caller supplies the price, which may be null. Modifiers
        /// are copied with the one-argument constructor, so they keep their own prices.
        /// </summary>
        public OrderItem(OrderItem item, decimal? price) 
        {
            ProductId = item.Product?.Id;
            // A null or empty modifier list becomes null, so the key is omitted instead of being
            // sent as an empty array.
            if (item.Modifiers != null && item.Modifiers.Count > 0)
            {
                Modifiers = new List<OrderItem>();
                foreach(OrderItem i in item.Modifiers)
                {
                    Modifiers.Add(new OrderItem(i));
                }
            }
            else
            {
                Modifiers = null;
            }
            Price = price;
            PositionId = null;
            // Only the primary component is carried over. SecondaryComponent, CommonModifiers,
            // Sum, PositionId and ProductSizeId are dropped.
            PrimaryComponent = item.PrimaryComponent != null ? new OrderItem(item.PrimaryComponent) : null;
            SecondaryComponent = null;
            CommonModifiers = null;
            Type = item.Type;
            Amount = item.Amount;
            Sum = null;
            ProductGroupId = item.ProductGroup?.Id;
            ProductGroup = null;
            ProductSizeId = null;
            ComboInformation = item.ComboInformation != null? new ComboInformation(item.ComboInformation) : null;
            Comment = null;
            Deleted = null;
        }

        /// <summary>
        /// Same mapping as the priced constructor, but it keeps the source Price. The copy recurses
        /// through nested modifiers and primary components until it reaches one that has neither.
        /// </summary>
        public OrderItem(OrderItem item)
        {
            ProductId = item.Product?.Id;
            if (item.Modifiers != null && item.Modifiers.Count > 0)
            {
                Modifiers = new List<OrderItem>();
                foreach (OrderItem i in item.Modifiers)
                {
                    Modifiers.Add(new OrderItem(i));
                }
            }
            else
            {
                Modifiers = null;
            }
            Price = item.Price;
            PositionId = null;
            PrimaryComponent = item.PrimaryComponent != null ? new OrderItem(item.PrimaryComponent) : null;
            SecondaryComponent = null;
            CommonModifiers = null;
            Type = item.Type;
            Amount = item.Amount;
            Sum = null;
            ProductGroupId = item.ProductGroup?.Id;
            ProductGroup = null;
            ProductSizeId = null;
            ComboInformation = item.ComboInformation != null ? new ComboInformation(item.ComboInformation) : null;
            Comment = null;
            Deleted = null;
        }
    }
}
