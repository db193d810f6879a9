/*
 * Keeps, per client IP, whether the client uses a WebSocket and when it was last seen, and answers
 * whether that IP still counts as authenticated.
 */
using System;
using System.Collections.Concurrent;
using ObriRel.Front.Kiosk.Interfaces;

namespace ObriRel.Front.Kiosk.Transport
{
    public class ConnectedClientsCache : IConnectedClientsCache
    {
        private readonly ConcurrentDictionary<string, (bool IsWsConnection, DateTime UpdateTime)> _cache = new();

        public void AddOrUpdate(string clientIp, bool isWSConnection)
        {
            _cache[clientIp] = new ValueTuple<bool, DateTime>(isWSConnection, DateTime.Now);
        }

        /// <summary>
        /// Unknown IPs fail. HTTP entries expire one hour after their last AddOrUpdate and are
        /// removed when checked: an entry updated at 10:00 passes at 10:59 but fails at 11:01.
        /// WebSocket entries never expire by time.
        /// </summary>
        public bool TryCheckAuth(string clientIp)
        {
            if (_cache.TryGetValue(clientIp, out var tuple))
            {
                // http запросы при этом не влияют друг на друга
                if (!tuple.IsWsConnection && tuple.UpdateTime.AddHours(1) < DateTime.Now)
                {
                    TryRemove(clientIp);
                    return false;
                }
                return true;
            }
            return false;
        }

        public bool TryRemove(string clientIp)
        {
            return _cache.TryRemove(clientIp, out _);
        }
    }
}
