using System;
using Resto.Front.Api.Data.Kitchen;

namespace ObriRel.SouschefMarking
{
    /// <summary>
    /// Per-item marking state; MarkedSkippedRescan marks an item whose marking was skipped.
    /// </summary>
    public enum MarkedOrderItemState
    {
        NotMarked = 0,

        Marked = 1,

        MarkedSkippedRescan = 2
    }
    
    public interface IMarkedKitchenOrdersItemCache
    {
        /// <summary>
        /// Keyed by kitchen order plus the base order item id, so one kitchen order can hold
        /// several items.
        /// </summary>
        void AddOrUpdate(ref IKitchenOrder kitchenOrder, Guid baseOrderItemId, MarkedKitchenOrderItem value);
        bool TryGetValue(IKitchenOrder kitchenOrder, Guid baseOrderItemId, out MarkedKitchenOrderItem value);
        void RemoveValue(ref IKitchenOrder kitchenOrder, Guid baseOrderItemId);
    }
}
