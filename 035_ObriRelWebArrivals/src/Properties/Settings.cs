/*
 * Exposes the plugin's application-scoped settings as typed, read-only properties of one shared
 * instance. Each property reads the entry named after itself; when the config lacks that entry,
 * the attribute's default text is converted to the property's type.
 */
namespace ObriRel.WebArrivals.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that reads from several threads share one locked
        /// collection.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1:5035/")]
        public string BaseAddress => (string)this[nameof(BaseAddress)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ApiKey => (string)this[nameof(ApiKey)];

        /// <summary>
        /// Converted from text, so a missing entry reads as false.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool UseExternalOrdersNumbers => (bool)this[nameof(UseExternalOrdersNumbers)];

        /// <summary>
        /// Strings are cast as stored, with no trimming.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string OrderExternalNumberPrefix => (string)this[nameof(OrderExternalNumberPrefix)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string QrCodeChequeHeader => (string)this[nameof(QrCodeChequeHeader)];
    }
}
