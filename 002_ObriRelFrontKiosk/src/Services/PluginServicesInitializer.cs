/*
 * Takes the plugin buttons, HTTP server and JSON-RPC services in its constructor without keeping
 * them, and its Start method runs no code.
 */
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.Services
{
    public class PluginServicesInitializer : IPluginServicesInitializer
    {
        public PluginServicesInitializer(IPluginButtons pluginButtons, IHttpServer httpServer, IEnumerable<IJsonRpcService> jsonRpcServices)
        {
        }
        
        public void Start()
        {
        }
    }
}
