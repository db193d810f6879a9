// Stand-in host (see README, stubs): automatic discounts bound to order types. A discount type whose
// "OrderTypeIds" (HostData) name order types is applied by the program itself to an order when the
// order gets one of those types, and taken off when the order's type changes to another.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.Host
{
    public partial class DiscountType
    {
        public List<Guid> OrderTypeIds { get; set; } = new List<Guid>();
    }

    public partial class HostState
    {
        /// <summary>A discount type bound to order types is the order's while the order has one of them.</summary>
        private readonly bool _orderTypeDiscountsRegistered = Edits.After("SetOrderType", "order type discounts", (s, o, c) =>
        {
            o.DiscountList.RemoveAll(d => d.DiscountTypeInfo?.OrderTypeIds.Count > 0);
            foreach (var type in s.Data.DiscountTypes.Where(t => o.OrderTypeInfo != null && t.OrderTypeIds.Contains(o.OrderTypeInfo.Id)))
                o.DiscountList.Add(new OrderDiscount { Id = Guid.NewGuid(), DiscountTypeInfo = type });
        });
    }
}
