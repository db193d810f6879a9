/*
 * Keeps one KitchenOrderStatus per order id; AddOrUpdate replaces an existing entry, and
 * TryGetValue returns a nullable status alongside the found flag.
 */
using System;
using ObriRel.WebArrivals.Core;

namespace ObriRel.WebArrivals.Interfaces;

public interface IKitchenOrdersCache
{
    void AddOrUpdate(Guid orderId, KitchenOrderStatus kitchenOrderStatus);
    void ClearAll();
    bool Contains(Guid orderId);
    bool TryGetValue(Guid orderId, out KitchenOrderStatus? kitchenOrderStatus);
}
