/*
 * Result of plugin initialization: a compatibility flag and the external plugin's version string.
 */
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Responses;

public class InitializeExternalPluginResponse
{
    [JsonProperty("compatible")]
    public bool Compatible { get; set; }

    [JsonProperty("externalPluginVersion")]
    public string ExternalPluginVersion { get; set; }
}
