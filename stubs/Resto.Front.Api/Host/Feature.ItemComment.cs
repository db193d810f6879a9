// An order item's comment as an entity (015 reads item.Comment?.Comment), and the host's copy of it.
using System;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public sealed class OrderItemComment : IOrderItemComment
    {
        public string Comment { get; set; }
        public static OrderItemComment Of(string text) => text == null ? null : new OrderItemComment { Comment = text };
    }

    public partial class OrderCompoundItem
    {
        IOrderItemComment IOrderCookingItem.Comment => OrderItemComment.Of(Comment);
    }
}
