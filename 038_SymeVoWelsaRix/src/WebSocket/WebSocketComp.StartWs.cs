using Get.Component.WebSocketComponent;
using Resto.Front.Api;

namespace SymeVo.WelsaRix.WebSocket
{
    public partial class WebSocketComp
    {
        /// <summary>Connects to the service's websocket; its commands are answered by WebSocketMethods.</summary>
        private void StartWs()
        {
            WsClient = WebSocketClient.GetInstance(WsClientOptions, Connected,
                message => PluginContext.Log.Info(message), (message, exception) => PluginContext.Log.Error(message, exception));
        }
    }
}
