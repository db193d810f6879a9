/*
 * Holds one product line of an order snapshot: line id, product id, amount and price, with the ids
 * serialized as strings. It can be built from a point-of-sale product item, from raw Guids, or
 * copied from another Item. Value equality lets SydafenOrder.Equals compare item lists with
 * SequenceEqual.
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class Item : IEquatable<Item>
    {
        #region Properties

        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("productId")] public string ProductId { get; set; }
        /// <summary>
        /// Amount is a non-nullable decimal, so the null-ignore setting never drops it and it is
        /// always written.
        /// </summary>
        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public decimal Amount { get; set; }
        [JsonProperty("price")] public decimal Price { get; set; }

        #endregion

        #region Constructors

        public Item()
        {
        }

        public Item(Item item)
        {
            Id = item.Id;
            ProductId = item.ProductId;
            Price = item.Price;
            Amount = item.Amount;
            Price = item.Price;
        }

        public Item(Guid? id, Guid productId, decimal amount, decimal price)
        {
            // A null Guid? turns into an empty string here, not into null.
            Id = id.ToString();
            ProductId = productId.ToString();
            Amount = amount;
            Price = price;
        }

        public Item(IOrderProductItem orderProductItem)
        {
            Id = orderProductItem.Id.ToString();
            ProductId = orderProductItem.Product.Id.ToString();
            Amount = orderProductItem.Amount;
            Price = orderProductItem.Price;
        }

        #endregion

        #region Equals

        public override bool Equals(object obj)
        {
            return Equals(obj as Item);
        }
        
        public bool Equals(Item other)
        {
            if (other == null)
            {
                return false;
            }

            // Decimal equality is numeric, so an amount of 1.0 equals 1.00. The Id check treats
            // two null ids as equal.
            return ((Id == null) ? other?.Id == null : Id.Equals(other.Id)) &&
                   Amount.Equals(other.Amount) &&
                   Price.Equals(other.Price) &&
                   ProductId.Equals(other.ProductId);
        }

        #endregion
    }
}
