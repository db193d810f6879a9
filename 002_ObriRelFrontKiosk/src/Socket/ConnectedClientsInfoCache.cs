/*
 * Keeps a shared map from a WebSocket connection id to the model of that connected client. Callers
 * add a model on connect and replace or change it through an update factory. They look it up by id
 * or by predicate, remove it on disconnect, and read immutable snapshots of all entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace ObriRel.Front.Kiosk.Socket
{
    public class ConnectedClientsInfoCache
    {
        private readonly ConcurrentDictionary<Guid, ConnectedWsClientModel> _cache = new ConcurrentDictionary<Guid, ConnectedWsClientModel>();
        
        public void Add(Guid connectionId, ConnectedWsClientModel connectedWsClient)
        {
            // TryAdd's result is dropped, so adding an id that is already present keeps the
            // existing model and quietly ignores the new one.
            _cache.TryAdd(connectionId, connectedWsClient);
        }

        public void Update(Guid connectionId, ConnectedWsClientModel connectedWsClient, Func<Guid, ConnectedWsClientModel, ConnectedWsClientModel> updateValueFactory)
        {
            // Stores connectedWsClient if the id is absent; otherwise the factory receives the id
            // and current model, and its return value replaces it.
            _cache.AddOrUpdate(connectionId, connectedWsClient, updateValueFactory);
        }

        public ConnectedWsClientModel GetValueOrDefault(Guid connectionId) =>
            _cache.TryGetValue(connectionId, out ConnectedWsClientModel result)
                ? result
                : null;

        public bool TryGetValue(Guid connectionId, out ConnectedWsClientModel value)
        {
            return _cache.TryGetValue(connectionId, out value);
        }

        public bool TryRemove(Guid connectionId)
        {
            return _cache.TryRemove(connectionId, out _);
        }

        /// <summary>
        /// ConcurrentDictionary values have no defined order, so with several matches any one of
        /// them may come back; null when none matches.
        /// </summary>
        public ConnectedWsClientModel GetByPredicate(Func<ConnectedWsClientModel, bool> predicate) => _cache.Values
            .FirstOrDefault(predicate);

        public IDictionary<Guid, ConnectedWsClientModel> GetAllItemsAsReadonly()
        {
            // Copies the current entries into a new immutable dictionary, so later cache changes
            // do not show in the returned map.
            return _cache.ToImmutableDictionary<Guid, ConnectedWsClientModel>();
        }
    }
}
