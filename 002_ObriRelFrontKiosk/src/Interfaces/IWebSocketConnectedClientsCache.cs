/*
 * Cache of WebSocket clients keyed by connection id. It supports add, update through a factory,
 * lookups, removal, predicate search and a read-only view of all items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ObriRel.Front.Kiosk.Transport.Models;

namespace ObriRel.Front.Kiosk.Interfaces;

public interface IWebSocketConnectedClientsCache
{
    void Add(Guid connectionId, ConnectedWsClientModel connectedWsClient);
    
    void Update(
        Guid connectionId,
        ConnectedWsClientModel connectedWsClient,
        Func<Guid, ConnectedWsClientModel, ConnectedWsClientModel> updateValueFactory);

    ConnectedWsClientModel GetValueOrDefault(Guid connectionId);
    
    bool TryGetValue(Guid connectionId, out ConnectedWsClientModel value);

    bool TryRemove(Guid connectionId);

    /// <summary>
    /// The nullable return type means no match yields null.
    /// </summary>
    ConnectedWsClientModel? GetByPredicate(Func<ConnectedWsClientModel, bool> predicate);
    
    IDictionary<Guid, ConnectedWsClientModel> GetAllItemsAsReadonly();
}
