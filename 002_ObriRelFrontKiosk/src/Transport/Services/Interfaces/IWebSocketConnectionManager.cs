/*
 * Tracks authorization of WebSocket connections and sends JSON-RPC notifications.
 * TryAuthorizeConnection returns a terminal config for a connection, and GetAuthorizedTerminalId
 * may return null. Notifications go to all clients or to one client by id.
 */
using System;
using Get.KioskData.Menu;
using Get.KioskData.DTOs;

namespace ObriRel.Front.Kiosk.Transport.Services.Interfaces
{
    public interface IWebSocketConnectionManager
    {
        public SSTConfig TryAuthorizeConnection(Guid connectionId, Guid sstId, string mac, WorkingState[] states);
        
        public Guid? GetAuthorizedTerminalId(Guid connectionId);

        public bool TryGetAuthorizationById(Guid id, out Guid outId);

        public void NotifyClients(string rpcMethod, object rpcParams);

        public void NotifyClient(Guid clientId, string rpcMethod, object rpcParams);
    }
}
