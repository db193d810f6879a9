/*
 * Holds, in memory, the marking record of each item of a kitchen order, keyed by the pair of
 * kitchen order Id and base order item id. Two items of one order, or one item id in two orders,
 * get separate entries, and repeating a pair overwrites its entry. Access goes through a
 * concurrent dictionary, so callers on different threads need no lock.
 */
using System;
using System.Collections.Concurrent;
using Resto.Front.Api.Data.Kitchen;

namespace ObriRel.SouschefMarking
{
    /// <summary>
    /// MarkedSkippedRescan is a separate value from Marked, so code that checks for Marked alone
    /// does not match it.
    /// </summary>
    public enum MarkedOrderItemState
    {
        NotMarked = 0,

        Marked = 1,

        MarkedSkippedRescan = 2
    }
    
    public interface IMarkedKitchenOrdersItemCache
    {
        void AddOrUpdate(ref IKitchenOrder kitchenOrder, Guid baseOrderItemId, MarkedKitchenOrderItem value);
        bool TryGetValue(IKitchenOrder kitchenOrder, Guid baseOrderItemId, out MarkedKitchenOrderItem value);
        void RemoveValue(ref IKitchenOrder kitchenOrder, Guid baseOrderItemId);
    }

    /// <summary>
    /// Marking state per (kitchen order id, base order item id), kept in memory.
    /// </summary>
    internal sealed class MarkedKitchenOrdersItemCache : IMarkedKitchenOrdersItemCache
    {
        /// <summary>
        /// Value-tuple keys compare by both Guids, so (A, B) and (A, C) are different entries.
        /// </summary>
        private readonly ConcurrentDictionary<(Guid, Guid), MarkedKitchenOrderItem> _items =
            new ConcurrentDictionary<(Guid, Guid), MarkedKitchenOrderItem>();

        public void AddOrUpdate(ref IKitchenOrder kitchenOrder, Guid baseOrderItemId, MarkedKitchenOrderItem value)
            => _items[(kitchenOrder.Id, baseOrderItemId)] = value;

        public bool TryGetValue(IKitchenOrder kitchenOrder, Guid baseOrderItemId, out MarkedKitchenOrderItem value)
            => _items.TryGetValue((kitchenOrder.Id, baseOrderItemId), out value);

        public void RemoveValue(ref IKitchenOrder kitchenOrder, Guid baseOrderItemId)
            => _items.TryRemove((kitchenOrder.Id, baseOrderItemId), out _);
    }
}
