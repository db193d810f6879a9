/*
 * Reduces a collection of kitchen cooking items to one KitchenOrderStatus value for the whole
 * order.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Kitchen;
using ObriRel.WebArrivals.Core;

namespace ObriRel.WebArrivals.Interfaces;

public interface IKitchenOrderStatusMapper
{
    KitchenOrderStatus MapToKitchenOrderStatus(IEnumerable<IKitchenOrderCookingItem> cookingItems);
}
