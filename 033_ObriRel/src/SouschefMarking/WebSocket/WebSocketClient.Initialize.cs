using System;
using System.Reflection;
using Get.Component.WebSocketComponent;

namespace ObriRel.SouschefMarking.WebSocket
{
    public partial class WebSocketClient
    {
        /// <summary>
        /// Connects to the kiosk plugin's websocket server. The connection is made in the
        /// background; its first connect is authorized as after a loss (WsClientOnConnectionChanged).
        /// </summary>
        private void InitializeClient()
        {
            _wsClientOptions = new WebSocketClientOptions(Assembly.GetExecutingAssembly(), _webSocketAddress,
                "ObriRelFrontKiosk", TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(5), nameof(SouchefMarkingPlugin));
            _connectionWasLost = true;
            _webSocketClient = Get.Component.WebSocketComponent.WebSocketClient.GetInstance(_wsClientOptions,
                WsClientOnConnectionChanged, message => _logger.Info(message), (message, exception) => _logger.Error(message, exception));
        }
    }
}
