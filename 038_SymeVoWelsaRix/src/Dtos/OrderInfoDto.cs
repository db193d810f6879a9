/*
 * Packs an order id with its product lines as ItemDto copies. Items is always a new list, left
 * empty when the given line list is null or empty, so readers never meet null there.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using System;

namespace SymeVo.WelsaRix.DTOs
{
    public class OrderInfoDto
    {
        public Guid OrderId { get; set; }
        public List<ItemDto> Items { get; set; }
        public OrderInfoDto() { }

        public OrderInfoDto(Guid orderId, List<IOrderProductItem> orderProductItems)
        {
            OrderId = orderId;
            Items = new List<ItemDto>();

            if (!(orderProductItems is null) && orderProductItems.Count > 0)
                foreach (var orderProductItem in orderProductItems)
                    Items.Add(new ItemDto(orderProductItem));
        }
    }
}
