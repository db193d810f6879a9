/*
 * Takes status and error messages reported by a connected client, logs them by severity, and
 * forwards the more serious ones to every connection registered as a notification plugin. When the
 * host terminal's culture is ru-RU, known English messages are replaced with Russian text, and the
 * notification caption switches language. A message containing "Kiosk was disabled" also flags the
 * sending connection as disabled in the shared client cache. Nothing is logged or forwarded for a
 * connection that has no authorized terminal id. Any failure is only logged, so the caller never
 * receives an error.
 */
using System;
using System.Linq;
using AustinHarris.JsonRpc;
using Resto.Front.Api;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Socket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public class CommonService : JsonRpcService, ICommonService
    {
        /// <summary>
        /// The culture name is compared exactly with `RussianCulture`. The two error words form the
        /// start of the notification window caption.
        /// </summary>
        private const string RussianCulture = @"ru-RU",
                             ErrorNameEn = @"Error",
                             ErrorNameRu = @"Ошибка";

        [JsonRpcMethod("")]
        public void AddMessage(string message, int level)
        {
            try
            {
                var culture = PluginContext.Operations.GetHostTerminalSettings().Culture.Name;
                var connectionId = (Guid) JsonRpcContext.Current().Value;
                // The id is only checked for a value. It gates logging and forwarding, but the
                // disabled flag below is set without it.
                var terminalId = WebSocketServer.GetAuthorizedTerminalId(connectionId);

                ConnectedWsClientModel connectedClient = null;
                if (WebSocketServer.ConnectedClientsCache.TryGetValue(connectionId, out connectedClient)
                    && message.Contains("Kiosk was disabled"))
                {
                    connectedClient.SetIsDisable(true);
                }

                var kioskName = connectedClient?.KioskName;
                // The caption is the error word plus the kiosk name, e.g. "Error: " followed by
                // the name. If the connection is not cached, the name is null and the caption ends
                // after the colon.
                var errorWindowCaption = (string.Equals(RussianCulture, culture) ? ErrorNameRu : ErrorNameEn) + ": " + kioskName;

                if (string.Equals(RussianCulture, culture))
                {
                    message = TranslateErrorMessage(message);
                }

                // Level 1 is only logged. Levels 2 to 4 are also sent to notification plugins and
                // are logged as info, warning and error. Any other level is dropped silently.
                if (terminalId.HasValue)
                {
                    switch (level)
                    {
                        case 1:
                            PluginContext.Log.Info(message ?? "");
                            break;
                        case 2:
                            SendNotification(level, message, errorWindowCaption);
                            PluginContext.Log.Info(message ?? "");
                            break;
                        case 3:
                            SendNotification(level, message, errorWindowCaption);
                            PluginContext.Log.Warn(message ?? "");
                            break;
                        case 4:
                            SendNotification(level, message, errorWindowCaption);
                            PluginContext.Log.Error(message ?? "");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
            }
        }

        private void SendNotification(int errorCode, string message, string windowCaption)
        {
            // The recipient ids are copied to a list first, and then each recipient is sent a
            // "notify" request carrying the level as its error code.
            var connectionIds = WebSocketServer.ConnectedClientsCache.GetAllItemsAsReadonly()
                .Where(c => c.Value.ClientType.Equals(WebSocketClientType.NotificationPlugin))
                .Select(connectionInfo => connectionInfo.Key).ToList();
            
            var requestParams = new NotifyPluginRequest(errorCode, windowCaption, message);
            connectionIds.ForEach(clientId => { WebSocketServer.NotifyClient(clientId, "notify", requestParams); });
        }

        /// <summary>
        /// Exact English messages map to fixed Russian texts. Messages containing "Kiosk was
        /// disabled" or "SST settings error" keep only the text between the first and second colon
        /// after a Russian prefix. For example, "Kiosk was disabled: no paper" keeps " no paper".
        /// Anything else is returned unchanged.
        /// </summary>
        private string TranslateErrorMessage(string errorMessage)
        {
            string translateMessage;
            switch (errorMessage)
            {
                case "Failed to open shift":
                    translateMessage = "Ошибка при открытии кассовой смены";
                    break;
                case "Failed to close shift":
                    translateMessage = "Ошибка при закрытии кассовой смены";
                    break;
                case "Failed to reopen shift":
                    translateMessage = "Ошибка при попытке переоткрыть кассовую смену";
                    break;
                case "Failed to print receipt":
                    translateMessage = "Ошибка при печати чека. Кончилась бумага.";
                    break;
                case "Payment terminal connection failure":
                    translateMessage = "Ошибка подключения к банковскому терминалу";
                    break;
                case "Payment error":
                    translateMessage = "Ошибка при оплате заказа";
                    break;
                case "Refund error":
                    translateMessage = "Ошибка при возврате заказа";
                    break;
                case "Reconciliation error":
                    translateMessage = "Ошибка при снятии сверки итогов";
                    break;
                case "Failed to cancel last payment":
                    translateMessage = "Не удалось отменить последний платеж";
                    break;
                case "Fiscal shift on KIOSK is Expired":
                    translateMessage = "Кассовая смена на киоске превысила 24 часа";
                    break;
                case "Got error while retrieving fiscal shift state":
                    translateMessage = "Возникла ошибка при получении состояния кассовой смены фискального регистратора";
                    break;
                default:
                    if (errorMessage.Contains("Kiosk was disabled"))
                    {
                        translateMessage = "Киоск будет отключен. Причина: " + errorMessage.Split(':')[1];
                    }
                    else if (errorMessage.Contains("SST settings error"))
                    {
                        translateMessage = "Ошибка в конфигурации киоска: " + errorMessage.Split(':')[1];
                    }
                    else
                    {
                        translateMessage = errorMessage;
                    }
                    break;
            }

            return translateMessage;
        }
    }
}
