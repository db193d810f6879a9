/*
 * JSON-RPC methods that identify WebSocket callers and take kiosks through registration and
 * authorization. GenerateTempCode issues a four-digit code held for 15 minutes in the shared
 * _tempCodes table. Register consumes that code and maps the caller's MAC header to a stored SST
 * config, returning its id. Authorize takes that id, claims a license slot, checks the config
 * against the host terminal group and the request headers, and marks the connection in
 * WsHandler.ConnectedClientsCache as a kiosk. It then drops any duplicate connection of the same
 * kiosk and schedules a delayed marking check. Other plugins identify themselves through
 * AuthorizeExternalClient or the older AuthNotify, which only set the connection's client type.
 */
using AustinHarris.JsonRpc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Transport.Models;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Data.Security;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace ObriRel.Front.Kiosk.Transport.Services
{
	public class AuthRpcService : JsonRpcService, IAuthService
	{
		/// <summary>
		/// Serializes license slot acquisition among Authorize calls that run on this service
		/// instance.
		/// </summary>
		private readonly object _licenseLock = new object();
		/// <summary>
		/// Cryptographic source for GenerateCode, so temporary codes are not predictable from
		/// earlier ones.
		/// </summary>
		private readonly RandomNumberGenerator rand = RandomNumberGenerator.Create();
		private readonly IMarkingValidationService _markingValidationService =
			DependencyInjectionContainer.ResolveService<IMarkingValidationService>();

		/// <summary>
		/// Accepts only the SouchefMarkingPlugin name, and any other name throws. If the connection
		/// is not in the cache, the name is not checked at all and "OK" is still returned.
		/// </summary>
		[JsonRpcMethod]
		public BaseSuccessWebSocketResponse AuthorizeExternalClient(string terminalId, string terminalName, string pluginName)
		{
			Guid contextConnectionId = (Guid)JsonRpcContext.Current().Value;
			if (WsHandler.ConnectedClientsCache.TryGetValue(contextConnectionId, out var connectedClientInfo))
			{
				var clientType = EnumHelper.GetEnumFromString<WebSocketClientType>(pluginName);
				if (clientType == WebSocketClientType.SouchefMarkingPlugin)
				{
					connectedClientInfo.SetClientType(WebSocketClientType.SouchefMarkingPlugin);
				}
				else
				{
					throw new ArgumentOutOfRangeException(nameof(pluginName), pluginName, "Unknown external plugin caller name");
				}
			}
			
			return new BaseSuccessWebSocketResponse("OK");
		}
		
		/// <summary>
		/// Tags the caller as a notification plugin. CommonRpcService.SendNotification later pushes
		/// error notifications to connections of that type.
		/// </summary>
		[JsonRpcMethod]
		[Obsolete("AuthNotify is deprecated, you need use AuthorizeExternalClient instead.")]
		public NotifyPluginResponse AuthNotify(string terminalId, string terminalName)
		{
		    Guid contextConnectionId = (Guid)JsonRpcContext.Current().Value;
			if (WsHandler.ConnectedClientsCache.TryGetValue(contextConnectionId, out var connectedClientInfo))
			{
				connectedClientInfo.SetClientType(WebSocketClientType.NotificationPlugin);
			}

			return new NotifyPluginResponse(200);
		}

		/// <summary>
		/// The code is valid for 15 minutes of local time. Assigning through the indexer replaces
		/// the expiry if the same code is already stored.
		/// </summary>
		[JsonRpcMethod]
		public string GenerateTempCode()
		{
			DateTime expire = DateTime.Now.AddMinutes(15);
			string code = GenerateCode();
			_tempCodes[code] = expire;
			return code;
		}

		/// <summary>
		/// Turns a one-time temporary code into an SST id. An existing config with the caller's MAC
		/// is reused, otherwise a new one is created from the MAC and Hostname headers.
		/// </summary>
		[JsonRpcMethod]
		public Guid Register(string code)
		{
			try
			{
				if (code == null)
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "TempCode is null", "TempCode is null");
				}

				Guid connectionId = (Guid)JsonRpcContext.Current().Value;
				if (!WsHandler.ConnectedClientsCache.TryGetValue(connectionId, out var connectedClientInfo))
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32603, "Internal error", "ConnectionId doesn`t exist", "ConnectionId doesn`t exist");
				}

				var webSocketContext = connectedClientInfo.WebSocketContext;
				// Both headers are required; a missing one ends the call with -32602 before the
				// code is looked at, so the code is not consumed.
				var hostname = webSocketContext.Headers.Get("Hostname") ?? throw new JsonRpcException(-32602, "Invalid params", "Hostname is null");
				var mac = webSocketContext.Headers.Get("MAC") ?? throw new JsonRpcException(-32602, "Invalid params", "MAC is null");
				PluginContext.Log.Info($"Hostname: {hostname}");
				PluginContext.Log.Info($"MAC: {mac}");

				if (!_tempCodes.ContainsKey(code))
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "TempCode is invalid", "TempCode is invalid");
				}

				DateTime expireDate = _tempCodes[code];
				// The code is removed before the expiry check, so each code can be used only once,
				// and an expired code is discarded by its first use.
				_tempCodes.Remove(code);

				if (expireDate < DateTime.Now)
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "TempCode is outdated", "TempCode is outdated");
				}

				// читаем, какой SST к этому моку относится
				SSTConfig cfg = ConfigStorage.GetConfigByMac(mac);

				if (cfg == null)
				{
					// создаем новый сст и записываем в него мак
					return ConfigStorage.CreateNew(mac, hostname);
				}
				else
				{
					return cfg.Id;
				}
			}
			catch (JsonRpcException jsonErr)
			{
				// JSON-RPC errors built above pass through unchanged, keeping their specific codes
				// and messages for the client.
				throw;
			}
			catch (Exception err)
			{
				// Any other failure is logged in full and returned as a generic -32603 error
				// carrying only the exception message.
				PluginContext.Log.Error($"{err}");
				throw new JsonRpcException(-32603, err.Message, null);
			}
		}

		/// <summary>
		/// Checks run in a fixed order: license, known connection, headers, SST config, order
		/// types, tables, SST code, MAC, sale point. The first failure ends the call with its own
		/// error code before the connection is marked as a kiosk, although the KioskId and name are
		/// already recorded by then.
		/// </summary>
		[JsonRpcMethod]
		public AuthResponse Authorize(Guid sstId, WorkingState[] states, string version, MarkingSupportType markingSupportType, bool terminalBlocked)
		{
			try
			{
				PluginContext.Log.Info($"SST version: {version}");
				PluginContext.Log.Info($"SST id: {sstId}");
				
				// The slot is acquired inside a using block and disposed as soon as the log line
				// is written, so this only proves a slot is available. An
				// InsufficientLicenseException becomes error -1021.
				if (!FenvoDexPlugin.IsDisableCheckLicense)
				{
					try
					{
						PluginContext.Log.Info($"Acquire one license slot {FenvoDexPlugin.CurrentLicenseModuleId} for terminal {sstId}");

						// Из-за того, что киосков может быть много, то такой вызов иногда даёт исключения LockRecursionException
						// из-за одновременного доступа к методу. 
						lock (_licenseLock)
						{
							using (PluginContext.Licensing.AcquireSlot(FenvoDexPlugin.CurrentLicenseModuleId.Value, sstId))
							{
								PluginContext.Log.Info("License slot acquired successfully");
							}
						}
					}
					catch (InsufficientLicenseException ex)
					{
						PluginContext.Log.Error($"An error occured while activating the kiosk license {FenvoDexPlugin.CurrentLicenseModuleId}", ex);
						throw new JsonRpcExceptionWithAdditionalInfo(
							-1021,
							"Authorize error",
							$"An error occured while activating the kiosk license {FenvoDexPlugin.CurrentLicenseModuleId}",
							$"An error occured while activating the kiosk license {FenvoDexPlugin.CurrentLicenseModuleId}");
					}
				}

				Guid connectionId = GetConnectionId();
				// Fails with -32603 if the cache is empty or this call's connection id is not in
				// it.
				if (WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly().Count < 1 || !WsHandler.ConnectedClientsCache.TryGetValue(connectionId, out var connectedClientInfo))
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32603, "Internal error", "ConnectionId does`t exist", "ConnectionId does`t exist");
				}

				var webSocketContext = connectedClientInfo.WebSocketContext;
				// A Hostname of exactly "TestApplication" skips the MAC match below; the MAC
				// header is still required.
				var isTestApplication = (webSocketContext.Headers.Get("Hostname") ?? throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "Hostname is null", "Hostname is null")) == "TestApplication";
				var mac = webSocketContext.Headers.Get("MAC") ?? throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "MAC is null", "MAC is null");

				SSTConfig sstConfig;
				// An empty id skips TryAuthorizeConnection and continues with a fresh SSTConfig,
				// so the validations below run against that default object.
				if (sstId == Guid.Empty)
				{
					sstConfig = new SSTConfig();
				}
				else
				{
					sstConfig = FenvoDexPlugin.WebSocketConnectionManager.TryAuthorizeConnection(connectionId, sstId, mac, states);
				}
				
				if (sstConfig == null)
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "SST is not registered", "SST is not registered");
				}

				// Stores the kiosk id and SST name on the connection, using a new model if the key
				// is absent and SetKioskInfo on the existing one otherwise.
				WsHandler.ConnectedClientsCache.Update(connectionId, new ConnectedWsClientModel(sstId, sstConfig.Name), (existingKey, existingValue) =>
				{
					return existingValue.SetKioskInfo(sstId, sstConfig.Name);
				});

				// At least one of the two order types must be set, and each one that is set must
				// exist in the front API, or the call fails with -32609 or -32610.
				if (sstConfig.OrderTypeId == null && sstConfig.TakeawayOrderTypeId == null)
					throw new JsonRpcExceptionWithAdditionalInfo(-32609, "Order type is not configured", null, "Order type is not configured");

				if (sstConfig.OrderTypeId != null)
				{
					if (PluginContext.Operations.TryGetOrderTypeById(sstConfig.OrderTypeId.Value) == null)
						throw new JsonRpcExceptionWithAdditionalInfo(-32610, $"OrderTypeId with id - {sstConfig.OrderTypeId.Value} not found", null, $"OrderTypeId with id - {sstConfig.OrderTypeId.Value} not found");
				}

				if (sstConfig.TakeawayOrderTypeId != null)
				{
					if (PluginContext.Operations.TryGetOrderTypeById(sstConfig.TakeawayOrderTypeId.Value) == null)
						throw new JsonRpcExceptionWithAdditionalInfo(-32610, $"OrderTypeId with id - {sstConfig.TakeawayOrderTypeId.Value} not found", null, $"OrderTypeId with id - {sstConfig.TakeawayOrderTypeId.Value} not found");
				}

				// Neither kiosk table may be the host terminal group's default table.
				ITable defaultTableInGroup = PluginContext.Operations.GetHostTerminalsGroup().DefaultTable;
				if (sstConfig.TakeawayTableId == defaultTableInGroup.Id)
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32610, $"TakeawayTableId cannot be equal to group default table id", null, $"TakeawayTableId cannot be equal to group default table id");
				}

				if (sstConfig.DefaultTableId == defaultTableInGroup.Id)
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32610, $"DefaultTableId cannot be equal to group default table id", null, $"DefaultTableId cannot be equal to group default table id");
				}

				if (string.IsNullOrEmpty(sstConfig.Code))
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32603, "Internal Error", "SST is not configured", "SST is not configured");
				}

				if (!isTestApplication && mac != sstConfig.MAC)
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "The kiosk has been configured with a different MAC.", "The kiosk has been configured with a different MAC.");
				}

				// проверяем, что Sale Point, в котором мы запущены, соответствует тому, где настроен сст терминал
				if (PluginContext.Operations.GetHostTerminalsGroup().Id != sstConfig.SalePointId)
				{
					throw new JsonRpcExceptionWithAdditionalInfo(-32604, "Invalid params", "SST is registered in other Sale Point", "SST is registered in other Sale Point");
				}

				FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(connectionId);

				// Values for the response: whether the cafe session is open, and the version of
				// this plugin assembly.
				var isCafeSessionOpened = MenuChangeNotifier.CafeSessionState == CafeSessionState.Open;
				var dllVersion = Assembly.GetExecutingAssembly().GetName().Version;

				// update connection state
				if (WsHandler.ConnectedClientsCache.TryGetValue(connectionId, out var connectedWsClientModel))
				{
					// Runs only when the connection is still cached; this is the step that makes
					// the caller a Kiosk client for RemoveDuplicateConnectedKiosk and for marking
					// checks.
					connectedWsClientModel.SetClientType(WebSocketClientType.Kiosk);
					connectedWsClientModel.SetMarkingSupportType(markingSupportType);
					connectedWsClientModel.SetIsDisable(terminalBlocked);
				}

				// check kiosk duplication
				RemoveDuplicateConnectedKiosk(connectionId, connectedWsClientModel);

				// Working mode is Preorder when the global PreorderMode setting is true, otherwise
				// Normal.
				var res = new AuthResponse(
					version: dllVersion,
					sessionState: isCafeSessionOpened,
					workingMode: FenvoDexPlugin.GlobalSettings.Get<bool>(s => s.PreorderMode) ? WorkingState.Preorder : WorkingState.Normal,
					loyaltyProvider: FenvoDexPlugin.LoyaltyProvider);

				// Имитируем задержку для прохождения валидации киоска
				Task.Run(async () =>
				{
					try
					{
						// The response is returned without waiting for this task. About two
						// seconds later, a kiosk whose marking support type fails validation is
						// disabled by connection id. Errors are only logged because nothing awaits
						// the task.
						await Task.Delay(2000);

						if (!_markingValidationService.ValidateKioskSupportMarkingType(markingSupportType))
						{
							_markingValidationService.DisableTerminalByMarkingSupport(connectionId);
						}
					}
					catch (Exception ex)
					{
						PluginContext.Log.Error("Error in delayed marking validation", ex);
					}
				});

				return res;
			}
			catch (JsonRpcException err)
			{
				throw;
			}
			catch (Exception err)
			{
				PluginContext.Log.Error($"{err}");
				throw new JsonRpcException(-32603, err.Message, null);
			}
		}

		/// <summary>
		/// Finds the first other cached Kiosk connection with the same non-null KioskId and the
		/// same IP, compared case-insensitively, and removes it so that one kiosk keeps only its
		/// newest connection.
		/// </summary>
		private void RemoveDuplicateConnectedKiosk(Guid currentConnectionId, ConnectedWsClientModel currentConnection)
		{
			var duplicateConnectedKiosk = WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly().FirstOrDefault(c => c.Key != currentConnectionId &&
					c.Value.KioskId != null && c.Value.KioskId == currentConnection.KioskId &&
					string.Equals(c.Value.IP, currentConnection.IP, StringComparison.OrdinalIgnoreCase) &&
					c.Value.ClientType == WebSocketClientType.Kiosk);

			// FirstOrDefault on a dictionary sequence yields a default pair with a null Value when
			// nothing matches, which is what this test detects.
			if (duplicateConnectedKiosk.Value != null)
			{
				WsHandler.ConnectedClientsCache.TryRemove(duplicateConnectedKiosk.Key);
				PluginContext.Log.Info($"Duplicate connected kiosk was removed. ConnectionId: {duplicateConnectedKiosk.Key} KioskId: {duplicateConnectedKiosk.Value.KioskId} KioskName: {duplicateConnectedKiosk.Value.KioskName} IP: {duplicateConnectedKiosk.Value.IP}");
			}
		}

		/// <summary>
		/// Produces a four-digit decimal string. The random unsigned value modulo 10000 lies in 0
		/// to 9999, and the string is then left-padded with zeros, for example 42 becomes "0042"
		/// and 0 becomes "0000".
		/// </summary>
		private string GenerateCode()
		{
			byte[] bytes = new byte[4];
			rand.GetBytes(bytes);
			int number = (int)(BitConverter.ToUInt32(bytes, 0) % 10000);
			string str = number > 0 ? number.ToString() : (-1 * number).ToString();
			// Each value below 10000 has at most four digits, so this branch always returns here.
			if (str.Length <= 4)
			{
				string strRes = string.Empty;
				for (int i = 4 - str.Length; i > 0; i--)
				{
					strRes += "0";
				}
				strRes += str;
				return strRes;
			}
			return str.Substring(str.Length - 4, 4);
		}

		private static readonly object _contextLock = new object();

		/// <summary>
		/// Reads the connection id that the JSON-RPC context carries for the current call, throwing
		/// -32603 instead of a cast error when the context or its value is missing.
		/// </summary>
		public Guid GetConnectionId()
		{
			lock (_contextLock)
			{
				var context = JsonRpcContext.Current();
				if (context == null || context.Value == null)
				{
					throw new JsonRpcException(-32603, "Internal error: JsonRpcContext is not initialized", null);
				}
				return (Guid)context.Value;
			}
		}

		/// <summary>
		/// Static, so every instance of the service shares the issued codes. Maps each code to its
		/// expiry, and entries leave only when Register consumes them.
		/// </summary>
		public static Dictionary<string, DateTime> _tempCodes = new Dictionary<string, DateTime>();
	}
}
