using ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;

namespace ObriRel.Loyalty.Briraria.SailPlay.Interfaces
{
    /// <summary>
    /// Builds cart data from an order for loyalty service requests.
    /// </summary>
    public interface IProductHelper
    {
        /// <summary>
        /// Возвращает строку в формате JSON с данными о продуктах в заказе
        /// </summary>
        string GetProductsAsCartItems(IOrder order);

        /// <summary>
        /// Возвращает список позиций для списания бонусов
        /// </summary>
        List<(Guid, decimal)> GetDiscountPositions(IOrder order, List<Position> positions);
    }
}
