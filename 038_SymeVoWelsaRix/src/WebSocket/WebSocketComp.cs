/*
 * Keeps a websocket client connection to the configured server for this terminal. A static
 * constructor builds the client options once, using a URL with the terminal group and terminal ids
 * and timeouts from the settings. It also builds the list of RPC method handlers, which is shared
 * by all instances. Each instance calls StartWs when it is constructed. Connected reports a
 * connection state to the log and as a front notification, and Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using Get.Component.WebSocketComponent;
using Resto.Front.Api;

namespace SymeVo.WelsaRix.WebSocket
{
    public partial class WebSocketComp: IDisposable
    {
        private static WebSocketClientOptions WsClientOptions { get; }
        private static List<object> Services { get; }
        private WebSocketClient WsClient { get; set; }

        static WebSocketComp()
        {
            // The URL is built from settings and plugin ids when the type is first used, so those
            // values must be set before any WebSocketComp is created.
            WsClientOptions = new WebSocketClientOptions(System.Reflection.Assembly.GetExecutingAssembly(),
                $"{Properties.Settings.Default.WsUrl}/ws/plugin/?terminal_group_id={WelsaRixPlugin.TerminalGroupId}&terminal_id={WelsaRixPlugin.TerminalId}",
                "WelsaRix",
                TimeSpan.FromSeconds(Properties.Settings.Default.CechConnectionTimeOutInSeconds),
                TimeSpan.FromSeconds(Properties.Settings.Default.ReconnectTimeOutInSeconds),
                "IIKO",
                20);
            // One WebSocketMethods instance serves every connection made by this type.
            Services = new List<object> { new WebSocketMethods() };
        }
        public WebSocketComp()
        {
            StartWs();
        }
        private void Connected(bool isConnected)
        {
            // Any exception thrown while logging or showing the message is caught and logged, so
            // it does not leave this method.
            try
            {
                if (isConnected)
                {
                    PluginContext.Log.Info("Successfully connection to websocket!");
                    PluginContext.Operations.AddNotificationMessage("Подключение к серверу успешно!", "WelsaRixPlugin");
                }
                else
                {
                    PluginContext.Log.Error("Connection to websocket failed!");
                    PluginContext.Operations.AddErrorMessage("Потеряно соединение с сервером!", "WelsaRixPlugin");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        /// <summary>
        /// Dispose does nothing when WsClient was never assigned.
        /// </summary>
        public void Dispose() => WsClient?.Dispose();
    }
}
