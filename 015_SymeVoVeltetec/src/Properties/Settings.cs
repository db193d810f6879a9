/*
 * Exposes the plugin's application-scoped configuration as typed, read-only properties on one
 * shared instance reached through Default. Each getter looks its value up by property name in the
 * settings base class, which falls back to the DefaultSettingValue attribute when the config file
 * has no entry. The properties have no setters, so the values cannot be changed and saved through
 * this class at runtime.
 */
namespace SymeVo.Veltetec.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that reads from different threads go through a
        /// locked settings object.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// The settings base converts the config text (here "5") to the property's declared type,
        /// and each getter then casts the stored object back to that type.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5")]
        public int DelayInSeconds => (int)this[nameof(DelayInSeconds)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string VeltetecAddress => (string)this[nameof(VeltetecAddress)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string VeltetecPlaceId => (string)this[nameof(VeltetecPlaceId)];

        /// <summary>
        /// The config text is parsed as a bool, so the entry must be a text that bool parsing
        /// accepts; without an entry the value is false.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool IgnoreSslError => (bool)this[nameof(IgnoreSslError)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string TransportApiKey => (string)this[nameof(TransportApiKey)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string TransportOrgId => (string)this[nameof(TransportOrgId)];

        /// <summary>The cloud API the wallet balances come from.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("https://api-ru.iiko.services")]
        public string TransportAddress => (string)this[nameof(TransportAddress)];

        /// <summary>
        /// The default is a serialized empty string array, so without a config entry the getter
        /// yields an empty StringCollection rather than null.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection PaymentTypeBonusIds => (global::System.Collections.Specialized.StringCollection)this[nameof(PaymentTypeBonusIds)];

        /// <summary>The address the connectivity check asks every minute.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://www.google.com")]
        public string InternetCheckAddress => (string)this[nameof(InternetCheckAddress)];
    }
}
