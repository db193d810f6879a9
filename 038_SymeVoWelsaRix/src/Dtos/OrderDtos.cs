/*
 * Turns ordered product items into serializable order descriptions. The full OrderInfoRequest
 * constructor wraps each given product item in an Item. An Item keeps only the product id, the
 * optional size id and the amount as a string. The parameterless constructors leave every property
 * unset, for serializers that fill them later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SymeVo.WelsaRix.Structures;
using Resto.Front.Api.Data.Orders;

namespace SymeVo.WelsaRix.Dtos
{
    public class Item
    {
        public Product Product { get; set; }
        public Size? Size { get; set; }
        public string Amount { get; set; }

        public Item()
        {

        }
        public Item(IOrderProductItem orderProductItem)
        {
            // Only the product id is copied into a new Product; the other product fields stay at
            // their defaults.
            Product = new Product { Id = orderProductItem.Product.Id};
            // A missing size becomes a null Size, not a Size with an empty id.
            Size = orderProductItem.Size == null
                ? null 
                : new Size() { Id = orderProductItem.Size.Id};
            // Uses the invariant culture's decimal format, so the separator does not depend on the
            // machine locale.
            Amount = orderProductItem.Amount.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class OrderInfoRequest
    {
        public Guid OrderId { get; set; }
        public Guid? ExternalUserId { get; set; }
        public int OrderNumber { get; set; }
        public string Created { get; set; }
        public OrderStatusTypes Status { get; set; }
        public List<Item> Items { get; set; }
        public OrderInfoRequest()
        {
        }

        public OrderInfoRequest(Guid orderId, List<IOrderProductItem> orderProductItems, OrderStatusTypes status, Guid? customerId, int orderNumber, string created)
        {
            OrderId = orderId;
            // Items is never null: a null or empty input list gives an empty Items list.
            Items = new List<Item>();
            if (orderProductItems is { Count: > 0 })
            {
                foreach (IOrderProductItem orderItem in orderProductItems)
                {
                    Items.Add(new Item(orderItem));
                }
            }
            Status = status;
            ExternalUserId = customerId;
            OrderNumber = orderNumber;
            // Created is stored as given; the callers in OrderExtensions pass it already
            // formatted.
            Created = created;
        }
    }
}
