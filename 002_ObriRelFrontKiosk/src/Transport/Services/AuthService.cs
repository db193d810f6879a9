/*
 * Handles the JSON-RPC calls that identify and admit clients on the kiosk WebSocket server. Each
 * call finds its client in `WebSocketServer.ConnectedClientsCache` by the connection Guid in the
 * current `JsonRpcContext`. A kiosk is admitted in three steps. First, `GenerateTempCode` stores a
 * short-lived four-digit code in `WebSocketServer.TempCodes`. Next, `Register` consumes that code
 * and returns a config id looked up or created by the MAC header. Finally, `Authorize` checks the
 * license and the stored config, then marks the connection as a `Kiosk`. Plugin callers instead
 * tag their connection through `AuthorizeExternalClient` or `AuthNotify`.
 */
using System;
using System.Net.WebSockets;
using System.Security.Cryptography;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using AustinHarris.JsonRpc;
using Get.KioskData.DTOs;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Properties;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using System.Reflection;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public class AuthService : JsonRpcService, IAuthService
    {
        /// <summary>
        /// Source of the random bytes behind each temporary registration code.
        /// </summary>
        private readonly RandomNumberGenerator rand = RandomNumberGenerator.Create();

        /// <summary>
        /// Static, so every service instance serializes its `JsonRpcContext` reads in
        /// `GetConnectionId` on one lock.
        /// </summary>
        private static readonly object _contextLock = new object();

        [JsonRpcMethod("")]
        public BaseSuccessWebSocketResponse AuthorizeExternalClient(string terminalId, string terminalName, string pluginName)
        {
            // A connection id that is not in the cache skips the type change, and the call still
            // answers "OK". A known connection with any plugin name other than
            // `SouchefMarkingPlugin` gets an `ArgumentOutOfRangeException`.
            var connectionId = (Guid) JsonRpcContext.Current().Value;
            if (WebSocketServer.ConnectedClientsCache.TryGetValue(connectionId, out var connectedClient))
            {
                if (pluginName.GetEnumFromString<WebSocketClientType>() == WebSocketClientType.SouchefMarkingPlugin)
                    connectedClient.SetClientType(WebSocketClientType.SouchefMarkingPlugin);
                else
                    throw new ArgumentOutOfRangeException(nameof(pluginName), pluginName, "Unknown external plugin caller name");
            }

            return new BaseSuccessWebSocketResponse("OK");
        }

        [JsonRpcMethod("")]
        [Obsolete("AuthNotify is deprecated, you need use AuthorizeExternalClient instead.")]
        public NotifyPluginResponse AuthNotify(string terminalId, string terminalName)
        {
            // Tagging the connection as `NotificationPlugin` makes it a recipient of the "notify"
            // messages that `CommonService.SendNotification` sends. An unknown connection still
            // gets status 200.
            var connectionId = (Guid) JsonRpcContext.Current().Value;
            if (WebSocketServer.ConnectedClientsCache.TryGetValue(connectionId, out var connectedClient))
            {
                connectedClient.SetClientType(WebSocketClientType.NotificationPlugin);
            }

            return new NotifyPluginResponse(200);
        }

        [JsonRpcMethod("")]
        public string GenerateTempCode()
        {
            var code = GenerateCode();
            // The expiry is stored here, not the creation time: local time plus 15 minutes, later
            // compared with `DateTime.Now` in `Register`.
            var dtoTempCodeCreated = DateTime.Now.AddMinutes(15);

            // If a fresh code collides with one already stored, the older entry's expiry is
            // overwritten, so both holders share one entry and only the first to call `Register`
            // can use it.
            if (WebSocketServer.TempCodes.ContainsKey(code))
            {
                WebSocketServer.TempCodes[code] = dtoTempCodeCreated;
            }
            else
            {
                WebSocketServer.TempCodes.Add(code, dtoTempCodeCreated);
            }

            return code;
        }

        [JsonRpcMethod("")]
        public Guid Register(string code)
        {
            try
            {
                if (code == null)
                    throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "TempCode is null", "TempCode is null");

                // The connection must already be in the cache because the Hostname and MAC headers
                // are read from its stored WebSocket context.
                var connectionId = (Guid) JsonRpcContext.Current().Value;
                if (!WebSocketServer.ConnectedClientsCache.TryGetValue(connectionId, out var connectedClient))
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32603, "Internal error", "ÑonnectionId doesn`t exist", "ÑonnectionId doesn`t exist");
                }

                var webSocketContext = connectedClient.WebSocketContext;

                var hostname = webSocketContext.Headers.Get("Hostname") ?? throw new JsonRpcException(-32602, "Invalid params", "Hostname is null");
                var mac = webSocketContext.Headers.Get("MAC") ?? throw new JsonRpcException(-32602, "Invalid params", "MAC is null");
                
                PluginContext.Log.Info($"Hostname: {hostname}");
                PluginContext.Log.Info($"MAC: {mac}");

                if (!WebSocketServer.TempCodes.ContainsKey(code))
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "TempCode is invalid", "TempCode is invalid");
                }

                // The code is removed before the expiry check, so each code works for one
                // `Register` call only, and an outdated code is also consumed.
                var dtoTempCodeCreated = WebSocketServer.TempCodes[code];
                WebSocketServer.TempCodes.Remove(code);

                if (dtoTempCodeCreated < DateTime.Now)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "TempCode is outdated", "TempCode is outdated");
                }

                var config = ConfigStorage.GetConfigByMac(mac);
                // Kiosks are keyed by MAC. A known MAC returns its existing config id with no new
                // entry, while an unknown MAC creates a config from the MAC and hostname.
                return config == null ? ConfigStorage.CreateNew(mac, hostname) : config.Id;
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        [JsonRpcMethod("")]
        public AuthResponse Authorize(Guid sstId, WorkingState[] states, string version)
        {
            try
            {
                PluginContext.Log.Info($"SST version: {version}");
                PluginContext.Log.Info($"SST id: {sstId}");
                // The license slot is taken per kiosk id before any connection or config check. A
                // missing slot ends the call with code -1021.
                if (!FenvoDexPlugin.IsDisableCheckLicense)
                {
                    try
                    {
                        PluginContext.Log.Info($"Acquire one license slot {FenvoDexPlugin.CurrentLicenseModuleId} for terminal {sstId}");
                        PluginContext.Licensing.AcquireSlot(FenvoDexPlugin.CurrentLicenseModuleId.Value, sstId);
                    }
                    catch (InsufficientLicenseException ex)
                    {
                        PluginContext.Log.Error($"An error occured while activating the kiosk license {FenvoDexPlugin.CurrentLicenseModuleId}", ex);
                        throw new JsonRpcExceptionWithAdditionalInfo(-1021, "Authorize error",
                            $"An error occured while activating the kiosk license {FenvoDexPlugin.CurrentLicenseModuleId}",
                            $"An error occured while activating the kiosk license {FenvoDexPlugin.CurrentLicenseModuleId}");
                    }
                }

                var connectionId = GetConnectionId();
                // This fails with the same "doesn't exist" error both when the cache is empty and
                // when this connection is absent.
                if (WebSocketServer.ConnectedClientsCache.GetAllItemsAsReadonly().Count < 1
                    || !WebSocketServer.ConnectedClientsCache.TryGetValue(connectionId, out var connectedClient))
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32603, "Internal error", "ÑonnectionId doesn`t exist", "ÑonnectionId doesn`t exist");
                }

                var webSocketContext = connectedClient.WebSocketContext;

                // A Hostname of exactly "TestApplication" is remembered here so that the MAC
                // comparison further down can be skipped. Both headers must still be present.
                var isTestingApp = (webSocketContext.Headers.Get("Hostname") ?? throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "Hostname is null", "Hostname is null")) == "TestApplication";
                var mac = webSocketContext.Headers.Get("MAC") ?? throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "MAC is null", "MAC is null");

                SSTConfig config;
                // An empty kiosk id gets a blank config rather than a lookup, so it can only pass
                // if that blank config satisfies every check below.
                if (sstId == Guid.Empty)
                {
                    config = new SSTConfig();
                }
                else
                {
                    config = WebSocketServer.TryAuthorizeConnection(connectionId, sstId, mac, states);
                }
                
                if (config == null)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "SST is not registered", "SST is not registered");
                }

                // Kiosk id and name are written to the cache entry before validation, so they stay
                // attached to the connection even if a later check rejects it.
                WebSocketServer.ConnectedClientsCache.Update(connectionId,
                    new ConnectedWsClientModel(sstId, config.Name),
                    (existingKey, existingValue) => existingValue.SetKioskInfo(sstId, config.Name));

                // At least one of the two order types must be set, and each one that is set must
                // exist in the front's order types.
                if (config?.OrderTypeId == null && config?.TakeawayOrderTypeId == null)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32609, "Order type is not configured", null, "Order type is not configured");
                }
                if (config.OrderTypeId != null && PluginContext.Operations.TryGetOrderTypeById(config.OrderTypeId.Value) == null)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32610, $"OrderTypeId with id - {config.OrderTypeId.Value} not found", null, $"OrderTypeId with id - {config.OrderTypeId.Value} not found");
                }
                if (config.TakeawayOrderTypeId != null && PluginContext.Operations.TryGetOrderTypeById(config.TakeawayOrderTypeId.Value) == null)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32610, $"OrderTypeId with id - {config.TakeawayOrderTypeId.Value} not found", null, $"OrderTypeId with id - {config.TakeawayOrderTypeId.Value} not found");
                }

                // A configured takeaway or default table may not be the host group's default
                // table. A null table id passes.
                var groupDefaultTable = PluginContext.Operations.GetHostTerminalsGroup().DefaultTable;
                if (config.TakeawayTableId != null && config.TakeawayTableId == groupDefaultTable.Id)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32610, "TakeawayTableId cannot be equal to group default table id", null, "TakeawayTableId cannot be equal to group default table id");
                }

                if (config.DefaultTableId != null && config.DefaultTableId == groupDefaultTable.Id)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32610, "DefaultTableId cannot be equal to group default table id", null, "DefaultTableId cannot be equal to group default table id");
                }

                if (string.IsNullOrEmpty(config.Code))
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32603, "Internal Error", "SST is not configured", "SST is not configured");
                }

                // Outside the test app, the MAC header must equal the MAC saved in the config, so
                // a config cannot be used from another device.
                if (!isTestingApp && mac != config.MAC)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32602, "Invalid params", "The kiosk has been configured with a different MAC.", "The kiosk has been configured with a different MAC.");
                }

                var groupId = PluginContext.Operations.GetHostTerminalsGroup().Id;
                
                // The config's sale point must be the current host terminals group, compared by
                // id.
                if (groupId != config.SalePointId)
                {
                    throw new JsonRpcExceptionWithAdditionalInfo(-32604, "Invalid params", "SST is registered in other Sale Point", "SST is registered in other Sale Point");
                }

                WebSocketServer.GetAuthorizedTerminalId(connectionId);

                var isCafeSessionOpened = MenuChangeNotifier.CafeSessionState == CafeSessionState.Opened;
                var pluginVersion = Assembly.GetExecutingAssembly().GetName().Version;

                if (WebSocketServer.ConnectedClientsCache.TryGetValue(connectionId, out var connectedWsClientModel))
                {
                    // The client becomes a `Kiosk` only after every check has passed, so a
                    // rejected connection keeps its earlier type.
                    connectedWsClientModel.SetClientType(WebSocketClientType.Kiosk);
                }
                
                // The response carries the plugin's assembly version, whether the cafe session is
                // open, Preorder or Normal mode taken from the settings flag, and the loyalty
                // provider.
                return new AuthResponse(pluginVersion, isCafeSessionOpened,
                                        ObriRel.Front.Kiosk.Properties.Settings.Default.PreorderMode ? WorkingState.Preorder : WorkingState.Normal,
                                        FenvoDexPlugin.LoyaltyProvider);
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        /// <summary>
        /// Gives a four-digit string from 0000 to 9999. The four random bytes read as a `uint` are
        /// reduced modulo 10 000 and left-padded with zeros. For example, 123456789 gives 6789 and
        /// "6789", while 42 gives "0042".
        /// </summary>
        private string GenerateCode()
        {
            var bytes = new byte[4];
            rand.GetBytes(bytes);
            var hashCode = (int) (BitConverter.ToUInt32(bytes, 0) % 10_000);
            var str = hashCode > 0 ? hashCode.ToString() : (-1 * hashCode).ToString();

            if (str.Length <= 4)
            {
                var zeroStr = string.Empty;
                for (var i = 4 - str.Length; i > 0; i--)
                {
                    zeroStr += "0";
                }

                zeroStr += str;
                return zeroStr;
            }
            else
                return str.Substring(str.Length - 4, 4);
        }

        /// <summary>
        /// Returns the calling connection's Guid held in `JsonRpcContext`. It throws -32603 when
        /// there is no context or no value, rather than failing on the cast.
        /// </summary>
        public Guid GetConnectionId()
        {
            lock (_contextLock) //для избежания гонки
            {
                var context = JsonRpcContext.Current();
                if (context == null || context.Value == null)
                {
                    throw new JsonRpcException(-32603, "Internal error: JsonRpcContext is not initialized", null);
                }
                
                return (Guid) context.Value;
            }
        }
    }
}
