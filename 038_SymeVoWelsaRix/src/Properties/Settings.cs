/*
 * Exposes the plugin's application-scoped settings through one synchronized shared instance, and
 * each property is read under its own name as the configuration key. With no config entry, both
 * service addresses are empty, full logging is off and the origin name is welsarix. The three
 * timeouts then default to 15, 30 and 10 seconds.
 */
namespace SymeVo.WelsaRix.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string StockUrl => (string)this[nameof(StockUrl)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string WsUrl => (string)this[nameof(WsUrl)];

        /// <summary>
        /// The text "False" is parsed into a bool, so a config value that is not a bool makes
        /// reading this property fail.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool IsFullLogging => (bool)this[nameof(IsFullLogging)];

        /// <summary>
        /// Whole seconds, as for the two other timeouts below.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("15")]
        public int RequestTimeOutInSeconds => (int)this[nameof(RequestTimeOutInSeconds)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("welsarix")]
        public string OriginName => (string)this[nameof(OriginName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("30")]
        public int CechConnectionTimeOutInSeconds => (int)this[nameof(CechConnectionTimeOutInSeconds)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("10")]
        public int ReconnectTimeOutInSeconds => (int)this[nameof(ReconnectTimeOutInSeconds)];
    }
}
