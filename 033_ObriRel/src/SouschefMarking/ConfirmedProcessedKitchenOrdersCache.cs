/*
 * Keeps, in memory, which confirmation button the cook chose for each kitchen order, with an
 * optional time of that choice. Entries are keyed only by the order's Id, so different
 * IKitchenOrder instances with the same Id share one entry, and adding again overwrites it. The
 * concurrent dictionary lets calls come from several threads without extra locking.
 */
using System;
using System.Collections.Concurrent;
using Resto.Front.Api.Data.Kitchen;

namespace ObriRel.SouschefMarking
{
    /// <summary>
    /// Button values stored as the first half of each cached pair.
    /// </summary>
    public enum ConfirmPaidKitchenOrderWindowButton
    {
        Pay = 0,
        Remarked = 1
    }

    public interface IConfirmedProcessedKitchenOrdersCache
    {
        void AddOrUpdate(ref IKitchenOrder kitchenOrder,
            (ConfirmPaidKitchenOrderWindowButton ConfirmPaidKitchenOrderWindowButton, DateTime? ConfirmPaidKitchenOrderWindowButtonDateTime) value);

        bool TryGetValue(IKitchenOrder kitchenOrder,
            out (ConfirmPaidKitchenOrderWindowButton ConfirmPaidKitchenOrderWindowButton, DateTime? ConfirmPaidKitchenOrderWindowButtonDateTime) value);

        void RemoveValue(ref IKitchenOrder kitchenOrder);
    }

    /// <summary>
    /// The cook's choice per kitchen order (by its id), kept in memory.
    /// </summary>
    internal sealed class ConfirmedProcessedKitchenOrdersCache : IConfirmedProcessedKitchenOrdersCache
    {
        private readonly ConcurrentDictionary<Guid, (ConfirmPaidKitchenOrderWindowButton, DateTime?)> _items =
            new ConcurrentDictionary<Guid, (ConfirmPaidKitchenOrderWindowButton, DateTime?)>();

        /// <summary>
        /// The indexer setter inserts or replaces; the ref parameter is only read for its Id and is
        /// never reassigned.
        /// </summary>
        public void AddOrUpdate(ref IKitchenOrder kitchenOrder,
            (ConfirmPaidKitchenOrderWindowButton ConfirmPaidKitchenOrderWindowButton, DateTime? ConfirmPaidKitchenOrderWindowButtonDateTime) value)
            => _items[kitchenOrder.Id] = value;

        /// <summary>
        /// Returns false and a default pair when the order's Id has no entry.
        /// </summary>
        public bool TryGetValue(IKitchenOrder kitchenOrder,
            out (ConfirmPaidKitchenOrderWindowButton ConfirmPaidKitchenOrderWindowButton, DateTime? ConfirmPaidKitchenOrderWindowButtonDateTime) value)
            => _items.TryGetValue(kitchenOrder.Id, out value);

        /// <summary>
        /// Removing an absent id does nothing, because TryRemove just returns false.
        /// </summary>
        public void RemoveValue(ref IKitchenOrder kitchenOrder) => _items.TryRemove(kitchenOrder.Id, out _);
    }
}
