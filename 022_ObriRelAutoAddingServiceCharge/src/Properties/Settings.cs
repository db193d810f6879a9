namespace ObriRel.AutoAddingServiceCharge.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string IikoUserPin => (string)this[nameof(IikoUserPin)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid ServiceFeeProductId => (global::System.Guid)this[nameof(ServiceFeeProductId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid TriggerProductId => (global::System.Guid)this[nameof(TriggerProductId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("10")]
        public int ServiceChargePercent => (int)this[nameof(ServiceChargePercent)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("PerOrder")]
        public string ServiceChargeMode => (string)this[nameof(ServiceChargeMode)];
    }
}
