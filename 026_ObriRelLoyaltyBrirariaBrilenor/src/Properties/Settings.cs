/*
 * Holds the loyalty service's address and credentials, plus the external-operations service name,
 * as typed, read-only properties of one synchronized shared instance. Each getter reads the entry
 * stored under its own property name.
 */
namespace ObriRel.Loyalty.Briraria.Brilenor.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1:9026/")]
        public string BaseAddress => (string)this[nameof(BaseAddress)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ShopId => (string)this[nameof(ShopId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ClientId => (string)this[nameof(ClientId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ClientSecret => (string)this[nameof(ClientSecret)];

        /// <summary>
        /// Tseh85LoyaltyPlugin registers the kiosk's external operations only when this name is
        /// non-empty; otherwise it logs an error and shows an error message at startup.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ExternalOperationsServiceName => (string)this[nameof(ExternalOperationsServiceName)];
    }
}
