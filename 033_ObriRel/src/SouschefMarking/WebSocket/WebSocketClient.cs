/*
 * Talks to the websocket server configured in settings. The constructor builds the underlying
 * client, connection changes drive reauthorization and user messages, and the request methods send
 * named messages and await typed replies. Each request method catches its own exceptions and
 * returns null or false, so callers see failures as missing results, not exceptions. The
 * _connectionWasLost flag links successive connection callbacks and decides whether a reconnect
 * must authorize again.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Get.Component.WebSocketComponent;
using ObriRel.SouchiefMarking.Properties;
using ObriRel.SouschefMarking.WebSocket.Dtos;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;

namespace ObriRel.SouschefMarking.WebSocket
{
    public partial class WebSocketClient : IWebSocketClient
    {
        private readonly string _webSocketAddress = Settings.Default.WebSocketServerAddress;
        private readonly ILogSousChefMarkingPlugin _logger;
        /// <summary>
        /// Static, so these options are shared by every instance of this class.
        /// </summary>
        private static WebSocketClientOptions _wsClientOptions;
        /// <summary>
        /// Starts false, so the first successful connection does not authorize from this handler;
        /// only a reconnect after a loss does.
        /// </summary>
        private bool _connectionWasLost;
        private Get.Component.WebSocketComponent.WebSocketClient _webSocketClient;

        public WebSocketClient(ILogSousChefMarkingPlugin logger)
        {
            _logger = logger;

            // A failure here is reported to the log and the user but not rethrown, so construction
            // still completes and _webSocketClient may stay null.
            try
            {
                InitializeClient();
            }
            catch (Exception e)
            {
                _logger.Error("Got error while initialize web socket client", e);

                PluginContext.Operations.AddErrorMessage(
                    "Ошибка, при старте веб-сокет клиента. Обратитесь в техническую поддержку!",
                    nameof(SouchefMarkingPlugin));
            }
        }

        private async void WsClientOnConnectionChanged(bool isConnected)
        {
            // Trace: a connect while the flag is false only clears the flag. A disconnect sets the
            // flag and shows an error. The next connect authorizes, shows a notification and
            // clears the flag.
            if (isConnected)
            {
                if (_connectionWasLost)
                {
                    var terminal = PluginContext.Operations.GetHostTerminal();
                    await TryAuthorizeAsync(terminal);

                    PluginContext.Log.Info("Successfully connection to websocket!");
                    PluginContext.Operations.AddNotificationMessage("Подключение к серверу успешно!",
                        $"{nameof(SouchefMarkingPlugin)}");
                }

                _connectionWasLost = false;
            }
            else
            {
                PluginContext.Log.Error(
                    $"Connection to websocket failed, next attempt to reconnect after {_wsClientOptions.ReconnectPeriod} seconds...");

                PluginContext.Operations.AddErrorMessage("Потеряно соединение с сервером!",
                    $"{nameof(SouchefMarkingPlugin)}");

                _connectionWasLost = true;
            }
        }

        public async Task<BaseStatusResponse> CheckMarkAsync(Guid productId, string commodityMark,
            decimal itemPrice)
        {
            try
            {
                // The price is truncated toward zero because the request carries an int; for
                // example, 149.99 becomes 149.
                var request = new CheckMarkRequest(productId, commodityMark, (int) itemPrice);
                return await _webSocketClient
                    .SendAndGetCallbackDataAsync<CheckMarkRequest, BaseStatusResponse>("CheckMark", request);
            }
            catch (Exception e)
            {
                // Any failure, including a null underlying client, returns null, so callers must
                // null-check the response.
                _logger.Error("Got internal error of type " + e.GetType().Name + " in CheckMarkAsync", e);
                return null;
            }
        }

        public async Task<bool> TryAuthorizeAsync(ITerminal terminal)
        {
            try
            {
                PluginContext.Log.Info("Sending authorization...");
                var request = new AuthorizationRequest(terminal);

                var response = await _webSocketClient
                    .SendAndGetCallbackDataAsync<AuthorizationRequest, BaseStatusResponse>(
                        "AuthorizeExternalClient", request, false);

                // A null response throws here and is caught below, which returns false.
                return response.IsSuccess(out _);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in TryAuthorizeAsync", e);
                return false;
            }
        }

        public async Task<BaseStatusResponse> PayOrderAsync(Guid orderId)
        {
            try
            {
                PluginContext.Log.Info("Sending pay marked order...");
                var request = new PayOrderRequest(orderId);

                // ConfigureAwait(false) lets the continuation run without the captured context.
                return await _webSocketClient
                    .SendAndGetCallbackDataAsync<PayOrderRequest, BaseStatusResponse>(
                        "PayOrder", request).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Got exception in PayOrderAsync", e);
                return null;
            }
        }

        public void Dispose()
        {
            // Null-conditional, because initialization in the constructor may have failed.
            _webSocketClient?.Dispose();
        }
    }
}
