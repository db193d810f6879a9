/*
 * Holds the state of one WebSocket client: its listener context, its own semaphore, client type,
 * terminal and kiosk identity, user session and a disabled flag. The first constructor builds a
 * record for a live connection. The second builds a kiosk-only record. Every property except the
 * context and semaphore can be changed later through the setters.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using Get.KioskData.Enums;


namespace ObriRel.Front.Kiosk.Socket
{
    public class ConnectedWsClientModel
    {
        public ConnectedWsClientModel(HttpListenerWebSocketContext webSocketContext, WebSocketClientType clientType, SemaphoreSlim clientSemaphoreSlim, Guid? terminalId)
        {
            WebSocketContext = webSocketContext;
            ClientType = clientType;
            ClientSemaphoreSlim = clientSemaphoreSlim;
            TerminalId = terminalId;
        }
        
        /// <summary>
        /// Leaves WebSocketContext and ClientSemaphoreSlim null and ClientType at its default
        /// value, so code reading such an instance gets no live socket from it.
        /// </summary>
        public ConnectedWsClientModel(Guid sstId, string name)
        {
            KioskId = sstId;
            KioskName = name;
        }

        public HttpListenerWebSocketContext WebSocketContext { get; }
        public SemaphoreSlim ClientSemaphoreSlim { get; }
        
        public MarkingSupportType KioskMarkingSupportType { get; private set; }
        public WebSocketClientType ClientType { get; private set; }
        public Guid? TerminalId { get; private set; }
        public bool IsDisabled { get; private set; }
        public string UserSessionId { get; private set; }
        public Guid? KioskId { get; private set; }
        public string KioskName { get; private set; }
        

        public void SetIsDisable(bool isDisabled)
        {
            IsDisabled = isDisabled;
        }
        
        public void SetUserSessionId(string userSessionId)
        {
            UserSessionId = userSessionId;
        }
        
        /// <summary>
        /// Returns the same instance, so a cache update factory can mutate and return the existing
        /// model in one expression.
        /// </summary>
        public ConnectedWsClientModel SetKioskInfo(Guid sstId, string name)
        {
            KioskId = sstId;
            KioskName = name;
            return this;
        }

        public void SetConfigId(Guid? configId)
        {
            // Writes to TerminalId, the same property the first constructor fills; the class has
            // no separate config id property.
            TerminalId = configId;
        }

        public void SetClientType(WebSocketClientType clientType)
        {
            ClientType = clientType;
        }
        
        public void SetMarkingSupportType(MarkingSupportType markingSupportType)
        {
            KioskMarkingSupportType = markingSupportType;
        }
    }
}
