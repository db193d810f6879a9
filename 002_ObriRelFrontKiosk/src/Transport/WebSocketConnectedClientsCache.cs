/*
 * Tracks live WebSocket clients by connection id. Add and TryRemove also record and clear the
 * client's IP in a second injected cache. Update writes to the connection map only and leaves the
 * IP cache unchanged. Reads either return the stored model directly or return an immutable copy of
 * the whole map.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Transport.Models;

namespace ObriRel.Front.Kiosk.Transport
{
    public class WebSocketConnectedClientsCache : IWebSocketConnectedClientsCache
    {
        private readonly IConnectedClientsCache _connectedClientsCache;
        private readonly ConcurrentDictionary<Guid, ConnectedWsClientModel> _cache = new ConcurrentDictionary<Guid, ConnectedWsClientModel>();

        public WebSocketConnectedClientsCache(IConnectedClientsCache connectedClientsCache)
        {
            _connectedClientsCache = connectedClientsCache;
        }

        public void Add(Guid connectionId, ConnectedWsClientModel connectedWsClient)
        {
            // A duplicate connection id keeps the existing entry, yet the new client's IP is still
            // marked true in the IP cache.
            _cache.TryAdd(connectionId, connectedWsClient);
            _connectedClientsCache.AddOrUpdate(connectedWsClient.IP, true);
        }

        public void Update(Guid connectionId, ConnectedWsClientModel connectedWsClient, Func<Guid, ConnectedWsClientModel, ConnectedWsClientModel> updateValueFactory)
        {
            // Update adds the client if the id is missing, but unlike Add it never registers the
            // IP.
            _cache.AddOrUpdate(connectionId, connectedWsClient, updateValueFactory);
        }

        public ConnectedWsClientModel GetValueOrDefault(Guid connectionId)
        {
            return _cache.TryGetValue(connectionId, out var value) ? value : null;
        }

        public bool TryGetValue(Guid connectionId, out ConnectedWsClientModel value)
        {
            return _cache.TryGetValue(connectionId, out value);
        }

        public bool TryRemove(Guid connectionId)
        {
            var result = _cache.TryRemove(connectionId, out var value);
            if (result)
            {
                // The IP cache is keyed by IP, not by connection, so removing one connection
                // clears the entry for that IP. A null IP is passed as an empty string.
                _connectedClientsCache.TryRemove(value.IP ?? "");
            }
            return result;
        }

        public ConnectedWsClientModel GetByPredicate(Func<ConnectedWsClientModel, bool> predicate)
        {
            return _cache.Values.FirstOrDefault(predicate);
        }

        public IDictionary<Guid, ConnectedWsClientModel> GetAllItemsAsReadonly()
        {
            // Each call copies every entry into a new immutable dictionary. Callers can enumerate
            // it safely, but it does not show later adds or removals.
            return _cache.ToImmutableDictionary();
        }
    }
}
