/*
 * Serves kiosk configuration over JSON-RPC. Both methods map the current connection's Guid to an
 * authorized terminal through WebSocketServer, then return that terminal's stored config or only
 * its visual part.
 */
using System;
using AustinHarris.JsonRpc;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Socket;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Transport.Services
{
    public class SettingsService : JsonRpcService, ISettingsService
    {
        [JsonRpcMethod("")]
        public VisualConfig GetTheme()
        {
            try
            {
                // The context value is cast to Guid; a value of another type throws and ends in
                // the generic -32603 branch below.
                Guid? authorizedTerminalId = WebSocketServer.GetAuthorizedTerminalId((Guid)JsonRpcContext.Current().Value);
                if (authorizedTerminalId == null)
                {
                    // A connection with no authorized terminal gets -32604 and must authorize
                    // before retrying.
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }
                return ConfigStorage.GetConfigById(authorizedTerminalId.Value).VisualConfig;
            }
            catch (JsonRpcException)
            {
                // Rethrown unchanged so the -32604 code reaches the client instead of being
                // rewrapped as -32603.
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(string.Format("{0}", ex));
                // Other failures are logged in full, while the client receives only the message
                // under the JSON-RPC internal error code.
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }

        [JsonRpcMethod("")]
        public SSTConfig GetConfig()
        {
            try
            {
                Guid? authorizedTerminalId = WebSocketServer.GetAuthorizedTerminalId((Guid)JsonRpcContext.Current().Value);
                if (authorizedTerminalId == null)
                {
                    throw new JsonRpcException(-32604, "Unauthorized", "Authorize first!");
                }
                // Same terminal lookup as GetTheme, but returns the whole config.
                return ConfigStorage.GetConfigById(authorizedTerminalId.Value);
            }
            catch (JsonRpcException)
            {
                throw;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(string.Format("{0}", ex));
                throw new JsonRpcException(-32603, ex.Message, null);
            }
        }
    }
}
