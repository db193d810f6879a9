/*
 * Takes log messages from kiosks over JSON-RPC, writes them to the plugin log and forwards levels
 * 2 to 4 to connected notification plugins. On a host terminal with ru-RU culture, known English
 * messages are translated to Russian and the window caption uses the Russian word for error. The
 * caption ends with the kiosk's name from WsHandler.ConnectedClientsCache. A message containing
 * "Kiosk was disabled" also marks that connection as disabled.
 */
using AustinHarris.JsonRpc;
using System;
using System.Linq;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Transport.Services
{
	public class CommonRpcService : JsonRpcService, ICommonService
	{
		/// <summary>
		/// Compared by exact ordinal match against the host terminal culture name, so only "ru-RU"
		/// gets Russian text.
		/// </summary>
		private const string RussianCulture = "ru-RU";
		private const string ErrorNameEn = "Error";
		private const string ErrorNameRu = "Ошибка";

		[JsonRpcMethod]
		public void AddMessage(string message, int level)
		{
			try
			{
				string cultureString = PluginContext.Operations.GetHostTerminalSettings().Culture.Name;
				var contextConnectionId = (Guid) JsonRpcContext.Current().Value;
				var terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(contextConnectionId);
				Transport.Models.ConnectedWsClientModel connectedWsClientModel = null;
			    // Marks the connection disabled even when the terminal is not authorized and
			    // nothing gets logged below.
			    if (WsHandler.ConnectedClientsCache.TryGetValue(contextConnectionId, out connectedWsClientModel) && message.Contains("Kiosk was disabled"))
			    {
			        connectedWsClientModel.SetIsDisable(true);
			    }

				var kioskName = connectedWsClientModel?.KioskName;
				// Example: on ru-RU with kiosk name "K1" the caption is "Ошибка: K1". With no
				// cached connection the name part is empty.
				var windowCaption = (string.Equals(RussianCulture, cultureString) ? ErrorNameRu : ErrorNameEn) + ": " + kioskName;
				if (string.Equals(RussianCulture, cultureString))
				{
					message = TranslateErrorMessage(message);
				}

				// Messages from connections without an authorized terminal id are dropped. Level 1
				// is only logged, levels 2 to 4 are also sent as notifications, and other levels
				// are ignored.
				if (terminalId.HasValue)
				{
					switch (level)
					{
						case 1: PluginContext.Log.Info(message ?? ""); break;
						case 2: SendNotification(level, message, windowCaption); PluginContext.Log.Info(message ?? ""); break;
						case 3: SendNotification(level, message, windowCaption); PluginContext.Log.Warn(message ?? ""); break;
						case 4: SendNotification(level, message, windowCaption); PluginContext.Log.Error(message ?? ""); break;
					}
				}
			}
			catch(Exception err)
			{
				// Every exception is logged and swallowed, so the caller receives no error.
				PluginContext.Log.Error($"{err}");
			}
		}

		private void SendNotification(int errorCode, string message, string windowCaption)
		{
			// Takes a list of matching connection ids first, so the sends below do not enumerate
			// the cache while it may change.
			var notifyPluginsClients = WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly()
				.Where(c => c.Value.ClientType.Equals(Transport.Models.WebSocketClientType.NotificationPlugin))
				.Select(connectionInfo => connectionInfo.Key)
				.ToList();

			// The message level is passed as the notification's error code, and the same request
			// object goes to every plugin.
			var requestParams = new DTO.NotifyPluginRequest(errorCode, windowCaption, message);
			notifyPluginsClients.ForEach(clientId =>
			{
				FenvoDexPlugin.WebSocketConnectionManager.NotifyClient(clientId, "notify", requestParams);
			});
		}

		/// <summary>
		/// Exact matches get a fixed Russian text, and unknown messages are returned unchanged.
		/// </summary>
		private string TranslateErrorMessage(string errorMessage)
		{
			string resultMessage;
			switch (errorMessage)
			{
				case "Failed to open shift":
					resultMessage = "Ошибка при открытии кассовой смены";
					break;
				case "Failed to close shift":
					resultMessage = "Ошибка при закрытии кассовой смены";
					break;
				case "Failed to reopen shift":
					resultMessage = "Ошибка при попытке переоткрыть кассовую смену";
					break;
				case "Failed to print receipt":
					resultMessage = "Ошибка при печати чека. Кончилась бумага.";
					break;
				case "Payment terminal connection failure":
					resultMessage = "Ошибка подключения к банковскому терминалу";
					break;
				case "Payment error":
					resultMessage = "Ошибка при оплате заказа";
					break;
				case "Refund error":
					resultMessage = "Ошибка при возврате заказа";
					break;
				case "Reconciliation error":
					resultMessage = "Ошибка при снятии сверки итогов";
					break;
				case "Failed to cancel last payment":
					resultMessage = "Не удалось отменить последний платеж";
					break;
				case "Fiscal shift on KIOSK is Expired":
					resultMessage = "Кассовая смена на киоске превысила 24 часа";
					break;
				case "Got error while retrieving fiscal shift state":
					resultMessage = "Возникла ошибка при получении состояния кассовой смены фискального регистратора";
					break;
				default:
				{
					if (errorMessage.Contains("Kiosk was disabled"))
					{
						// Requires at least one colon in the message. Only the text between the
						// first and second colons is kept, so "Kiosk was disabled: no paper" gives
						// the reason " no paper".
						resultMessage = "Киоск будет отключен. Причина: " + errorMessage.Split(':')[1];
					}
					else if (errorMessage.Contains("SST settings error"))
					{
						resultMessage = "Ошибка в конфигурации киоска: " + errorMessage.Split(':')[1];
					}
					else
					{
						resultMessage = errorMessage;
					}

					break;
				}
			}
		
			return resultMessage;
		}
	}
}
