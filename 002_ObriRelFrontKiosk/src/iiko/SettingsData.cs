using Newtonsoft.Json;

namespace ObriRel.Front.Kiosk.iiko
{
    /// <summary>
    /// The first setting of the plugin settings record be6d79c4-…: the version the settings were made for.
    /// </summary>
    public class SettingsData
    {
        [JsonProperty("Version")]
        public string Version { get; set; }
    }
}
