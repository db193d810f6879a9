/*
 * Heartbeat payload that QMApiClient.SendAlive posts. Every property is computed when the object
 * is serialized, reading the host restaurant, terminal group and terminal names from the plugin
 * context.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using System.Reflection;

namespace SymeVo.QualityMark.QualityMark.Models
{ 
    public class QmAliveRequest
    {
        [JsonProperty("department")] 
        public string Department => PluginContext.Operations.GetHostRestaurant().Name;

        [JsonProperty("restorauntGroup")]
        public string RestorauntGroup => PluginContext.Operations.GetHostTerminalsGroup().Name;

        [JsonProperty("cashRegisterName")]
        public string CashRegisterName => PluginContext.Operations.GetHostTerminal().Name;

        [JsonProperty("versionPlugin")]
        public int VersionPlugin => int.Parse(Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".", ""));
    }
}
