/*
 * Exposes JSON-RPC methods that return the configuration of the terminal bound to the calling
 * connection. Each call reads the connection id from the current RPC context, asks the WebSocket
 * connection manager for the authorized terminal id, and looks the config up in ConfigStorage.
 * Unauthorized connections get error -32604, and any other failure is logged and returned as
 * -32603.
 */
using AustinHarris.JsonRpc;
using System;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using ObriRel.Front.Kiosk.Services;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public class SettingsRpcService : JsonRpcService, ISettingsService, IJsonRpcService
    {
        /// <response code="200">Return terminal settings</response>
        [JsonRpcMethod("")]
        public Get.KioskData.Menu.VisualConfig GetTheme()
        {
            try
            {
                // The context value is cast straight to Guid, so a missing or differently typed
                // value throws and is reported as -32603.
                Guid connectionId = (Guid)JsonRpcContext.Current().Value;
                Guid? terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(connectionId);
                if (!terminalId.HasValue)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }
                return ConfigStorage.GetConfigById(terminalId.Value).VisualConfig;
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
        /// <response code="200">Return terminal settings</response>
        [JsonRpcMethod("")]
        public Get.KioskData.Menu.SSTConfig GetConfig()
        {
            try
            {
                Guid connectionId = (Guid)JsonRpcContext.Current().Value;
                Guid? terminalId = FenvoDexPlugin.WebSocketConnectionManager.GetAuthorizedTerminalId(connectionId);
                if (!terminalId.HasValue)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }
                // Returns the whole config, of which GetTheme returns only the VisualConfig part.
                return ConfigStorage.GetConfigById(terminalId.Value);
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
    }
}
