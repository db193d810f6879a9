/*
 * Gives the FensaRix plugin typed, read-only access to its six settings on one synchronized
 * instance. Each setting is looked up by its own property name through nameof, so renaming a
 * property changes the config key it reads.
 */
namespace SymeVo.FensaRix.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string BaseUrl => (string)this[nameof(BaseUrl)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("FensaRix")]
        public string ExternalOperationsServiceName => (string)this[nameof(ExternalOperationsServiceName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool FullLogging => (bool)this[nameof(FullLogging)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string IikoPin => (string)this[nameof(IikoPin)];

        /// <summary>
        /// Unboxed as a Guid, so the configured text must convert to a Guid.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid PaymentTypeId => (global::System.Guid)this[nameof(PaymentTypeId)];

        /// <summary>
        /// The default text "30" becomes the int 30. The property name is kept as it is because it
        /// is also the config key.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("30")]
        public int RequestTimOutPerSeconds => (int)this[nameof(RequestTimOutPerSeconds)];
    }
}
