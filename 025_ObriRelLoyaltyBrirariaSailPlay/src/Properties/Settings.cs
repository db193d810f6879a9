/*
 * Exposes the plugin's application-scoped configuration as typed, read-only properties of one
 * shared instance. Each getter reads the entry stored under its own property name and falls back
 * to the declared default when the config file has no such entry.
 */
namespace ObriRel.Loyalty.Briraria.SailPlay.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper, and Default always hands out that one
        /// wrapper, so every caller shares the same loaded values.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1:9025/")]
        public string BaseAddress => (string)this[nameof(BaseAddress)];

        /// <summary>
        /// The value is unboxed to int. nameof ties the lookup key to the property name, so
        /// renaming a property also renames the config entry it reads.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int StoreDepartmentId => (int)this[nameof(StoreDepartmentId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int StoreDepartmentKey => (int)this[nameof(StoreDepartmentKey)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int PinCode => (int)this[nameof(PinCode)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid DiscountId => (global::System.Guid)this[nameof(DiscountId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ExternalOperationsServiceName => (string)this[nameof(ExternalOperationsServiceName)];
    }
}
