/*
 * Exposes the marking plugin's application-scoped settings as typed read-only properties, read
 * through the single synchronized Default instance. DefaultSettingValue supplies any value the
 * config file lacks.
 */
namespace ObriRel.SouchiefMarking.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("ws://127.0.0.1:8001/")]
        public string WebSocketServerAddress => (string)this[nameof(WebSocketServerAddress)];

        /// <summary>
        /// The stored text is converted to int by the settings base, by the property's type.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5")]
        public int KitchenOrderItemProcessingStatus => (int)this[nameof(KitchenOrderItemProcessingStatus)];

        /// <summary>
        /// A single string that defaults to empty; how it is split into names is left to the code
        /// that reads it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ProcessedOrderOriginNames => (string)this[nameof(ProcessedOrderOriginNames)];
    }
}
