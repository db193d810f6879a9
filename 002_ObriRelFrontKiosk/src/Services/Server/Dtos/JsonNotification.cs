using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.Services.Server.Dtos;

/// <summary>
/// A JSON-RPC notification the plugin pushes to a kiosk (no id: no answer expected).
/// </summary>
public class JsonNotification
{
    [JsonProperty("jsonrpc")]
    public string JsonRpc { get; } = "2.0";

    [JsonProperty("method")]
    public string Method { get; set; }

    [JsonProperty("params")]
    public object Params { get; set; }
}
