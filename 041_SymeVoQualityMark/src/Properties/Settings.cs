namespace SymeVo.QualityMark.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one shared instance so that access to its values is locked.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>Port of the waiter-app API on the main terminal.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("9055")]
        public int ControllerPort => (int)this[nameof(ControllerPort)];

        /// <summary>
        /// These settings are application-scoped: there are no setters and Save does not write
        /// them. A value missing from the config gives the default in the attribute.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool ApiFullLogging => (bool)this[nameof(ApiFullLogging)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string User => (string)this[nameof(User)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Pass => (string)this[nameof(Pass)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int AssetId => (int)this[nameof(AssetId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("0")]
        public int SalePointId => (int)this[nameof(SalePointId)];

        /// <summary>
        /// Read as a TimeSpan: the default "01:00:00" is one hour, and "00:30:00" would be thirty
        /// minutes.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("01:00:00")]
        public global::System.TimeSpan GetCardsTimerTimeOut => (global::System.TimeSpan)this[nameof(GetCardsTimerTimeOut)];

        /// <summary>
        /// In minutes: the default 5 gives five minutes.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5")]
        public int QRLifespanPerMinutes => (int)this[nameof(QRLifespanPerMinutes)];

        /// <summary>True: a plain card number (not only a QR) checks the guest in.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool DualSolution => (bool)this[nameof(DualSolution)];

        /// <summary>Seconds.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("30")]
        public int RequestsTimeout => (int)this[nameof(RequestsTimeout)];

        /// <summary>Base address of the loyalty server, ending with "/".</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1:18410/")]
        public string Endpoint => (string)this[nameof(Endpoint)];

        /// <summary>
        /// In minutes, like QRLifespanPerMinutes: the default 5 gives five minutes.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5")]
        public int SendAliveTimeoutPerMinutes => (int)this[nameof(SendAliveTimeoutPerMinutes)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string iikoUserPin => (string)this[nameof(iikoUserPin)];
    }
}
