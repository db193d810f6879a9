/*
 * Holds the plugin's settings with built-in defaults that a JSON settings file can override. These
 * include the address and key for the remote API, the names used for the external operation, a
 * timer value, feature switches, and a list of product codes.
 */
using System.Collections.Generic;
using Get.Component.JsonConfig;

namespace ObriRel.MarkingExternalOperation.Configuration;

public class PluginSettings
{
    public string DxBxBaseUrl { get; set; } = "https://test-2.dxbx.ru/api/integration/marking/v1/";
    
    public string DxBxApiKey { get; set; } = "YOUR_API_KEY";

    /// <summary>
    /// The value is read from the settings entry whose name is written in the attribute, spelled
    /// exactly as it appears there.
    /// </summary>
    [MapFromSettingName("ExternalOpertionServiceName")]
    public string ExternalOperationServiceName { get; set; } = "kioskPlugin";
    
    public string ExternalDataOperationName { get; set; } = "getExternalData";

    public int CheckUpdatesTimer { get; set; } = 60;

    public bool UseKegsDxB { get; set; } = false;
    
    public bool EnableDxBxIntegration { get; set; } = true;
    
    /// <summary>
    /// Default list holds the codes "2202" and "2202100000"; a list read from the file replaces it.
    /// </summary>
    [Newtonsoft.Json.JsonProperty(ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace)]
    public List<string> ProductsEanCodes { get; set; } = ["2202", "2202100000"];
    
    public bool UseGtinsValidation { get; set; } = true;
}
