/*
 * Authorizes WebSocket connections and pushes JSON notifications to them, working only through the
 * shared WsHandler.ConnectedClientsCache. Authorization looks up a config by id and stores that
 * config's id on the cached client. The two lookup methods later read the client's TerminalId.
 * NotifyClients picks out kiosk clients and passes each to NotifyClient. NotifyClient serializes
 * the message and hands the send to a background task. That task holds the client's semaphore
 * during the send, and failures at either stage are logged and also shown as an on-screen error
 * message for 15 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using Get.KioskData.DTOs;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Services.Server.Dtos;
using ObriRel.Front.Kiosk.Transport.Models;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public class WebSocketConnectionsManager : IWebSocketConnectionManager
    {
        private readonly ILog _log;

        public WebSocketConnectionsManager(ILog log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns null if the config is unknown or if the connection isn't in the cache; in both
        /// cases nothing is stored on the client.
        /// </summary>
        public SSTConfig TryAuthorizeConnection(Guid connectionId, Guid sstId, string mac, WorkingState[] states)
        {
            var sstConfig = ConfigStorage.GetConfigById(sstId);
            if (sstConfig == null)
            {
                return null;
            }

            if (!WsHandler.ConnectedClientsCache
                    .TryGetValue(connectionId, out var connectedClient))
                return null;

            connectedClient.SetConfigId(sstConfig.Id);

            return sstConfig;
        }

        /// <summary>
        /// Returns null for an unknown connection, logged as info, and for a known connection with
        /// no TerminalId, logged as a warning; callers can tell these cases apart only from the
        /// log.
        /// </summary>
        public Guid? GetAuthorizedTerminalId(Guid connectionId)
        {
            if (!WsHandler.ConnectedClientsCache
                    .TryGetValue(connectionId, out var connectedClient))
            {
                _log.Info($"Trying to check authorization for connection {connectionId} returned null");
                return null;
            }

            if (connectedClient.TerminalId == null)
            {
                _log.Warn("Context Unauthorized");
            }

            return connectedClient.TerminalId;
        }

        public bool TryGetAuthorizationById(Guid id, out Guid outId)
        {
            // outId is set before any check, so it is Guid.Empty every time false is returned.
            outId = Guid.Empty;

            if (!WsHandler.ConnectedClientsCache.TryGetValue(id, out var client))
            {
                return false;
            }

            if (client.TerminalId == null)
            {
                return false;
            }

            outId = client.TerminalId.Value;
            return true;
        }

        public void NotifyClients(string rpcMethod, object rpcParams)
        {
            // The matching keys are copied into a list before any send starts, so each call works
            // from a fixed set of kiosk clients even if connections come or go during the loop.
            foreach (var clientId in new List<Guid>(WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly()
                .Where(c => c.Value.ClientType.Equals(WebSocketClientType.Kiosk)).Select(c => c.Key)))
            {
                NotifyClient(clientId, rpcMethod, rpcParams);
            }
        }

        public void NotifyClient(Guid clientId, string rpcMethod, object rpcParams)
        {
            try
            {
                // The throw sends a missing client to the same catch as a serialization error, so
                // callers never see an exception from this method.
                if (!WsHandler.ConnectedClientsCache.TryGetValue(clientId, out var client))
                {
                    throw new Exception($"Failed to get client by ID - {clientId}");
                }

                var notification = new JsonNotification
                {
                    Method = rpcMethod,
                    Params = rpcParams
                };
                var serializedNotification = JsonConvert.SerializeObject(notification);
                _log.Info($"NOTIFICATION: {serializedNotification}");
                var outputBuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(serializedNotification));
                // This is fire-and-forget: NotifyClient returns before the send runs, so send
                // failures are handled only inside SendNotificationAsync.
                Task.Run(() => SendNotificationAsync(client, outputBuffer));
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage($"An error occurred while notifying the client: {e.Message}", "FenvoDex", TimeSpan.FromSeconds(15));
                _log.Error($"An error occurred while notifying the client: {e.Message}", e);
            }
        }
        
        private async Task SendNotificationAsync(ConnectedWsClientModel client, ArraySegment<byte> outputBuffer)
        {
            try
            {
                if (client.WebSocketContext.WebSocket.State == WebSocketState.Open)
                {
                    try
                    {
                        // The per-client semaphore keeps sends to one socket from overlapping,
                        // because a WebSocket allows only one send in progress at a time.
                        await client.ClientSemaphoreSlim.WaitAsync();
                        await client.WebSocketContext.WebSocket.SendAsync(outputBuffer, WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
                    }
                    finally
                    {
                        client.ClientSemaphoreSlim.Release();
                    }
                }
                else
                {
                    // A message for a socket that isn't open is dropped after this warning and
                    // never retried.
                    _log.Warn($"Could notify client, because the connection state is not open, current state: {Enum.GetName(typeof(WebSocketState), client.WebSocketContext.WebSocket.State)}");
                }
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage($"An error occurred while notifying the client: {e.Message}", "FenvoDex", TimeSpan.FromSeconds(15));
                _log.Error($"An error occurred while notifying the client: {e.Message}", e);
            }
        }
    }
}
