/*
 * Keeps the ids of orders whose payment failed as a thread-safe set; re-adding an id keeps it
 * once.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using ObriRel.Front.Kiosk.Interfaces;

namespace ObriRel.Front.Kiosk.Services
{
    /// <summary>The orders whose payment failed, until they are paid or dropped.</summary>
    public class PaymentErrorOrderCache : IPaymentErrorOrderCache
    {
        /// <summary>
        /// The byte value is ignored; only the keys matter.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, byte> _orders = new ConcurrentDictionary<Guid, byte>();

        public void AddOrUpdate(Guid orderId) => _orders[orderId] = 0;

        public void Remove(Guid orderId) => _orders.TryRemove(orderId, out _);

        public void RemoveAll() => _orders.Clear();

        /// <summary>
        /// Returns a copy, so later changes do not affect it.
        /// </summary>
        public IReadOnlyList<Guid> GetAll() => _orders.Keys.ToList();
    }
}
