/*
 * Holds failed reports in a thread-safe first-in, first-out queue; TryTake returns false on an
 * empty queue instead of blocking.
 */
using System.Collections.Concurrent;
using ObriRel.WebArrivals.Dtos;
using ObriRel.WebArrivals.Interfaces;

namespace ObriRel.WebArrivals.Services
{
    /// <summary>
    /// Failed status reports, taken back in the order they failed.
    /// </summary>
    public class FailedRequestsCache : IFailedRequestsCache
    {
        private readonly ConcurrentQueue<KitchenOrderChangedRequest> _requests = new ConcurrentQueue<KitchenOrderChangedRequest>();

        public void Add(KitchenOrderChangedRequest request) => _requests.Enqueue(request);

        public bool TryTake(out KitchenOrderChangedRequest request) => _requests.TryDequeue(out request);

        public void Clear()
        {
            // Drains one item at a time; an item added during the drain may be removed too, and
            // Count is only a snapshot.
            while (_requests.TryDequeue(out _)) { }
        }

        public int Count => _requests.Count;
    }
}
