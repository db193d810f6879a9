/*
 * Holds the Talbetia plugin's settings as read-only, application-scoped properties on a single
 * synchronized instance reached through Default. Every getter passes nameof(property) to the
 * indexer, so the config key is the property name itself, and renaming a property changes which
 * entry it reads. Settings that have a DefaultSettingValue fall back to that text when the config
 * has no entry. The four without one (counterparty_id, MainTerminalUri,
 * RegexToReplaceToEmptyString and SelfHostedServerPort) declare no fallback here.
 */
namespace SymeVo.Plugin.Talbetia.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Config : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Static readonly, so the wrapper is built once, when the type initializes, and shared by
        /// every caller.
        /// </summary>
        private static readonly Config defaultInstance = (Config)Synchronized(new Config());

        public static Config Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Api1CUri => (string)this[nameof(Api1CUri)];

        /// <summary>
        /// The lower-case names apikey and club_id are the config keys through nameof, so changing
        /// their spelling or casing would look up a different entry.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string apikey => (string)this[nameof(apikey)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string club_id => (string)this[nameof(club_id)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Username => (string)this[nameof(Username)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Password => (string)this[nameof(Password)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string BaseUser => (string)this[nameof(BaseUser)];

        [global::System.Configuration.ApplicationScopedSetting]
        public string counterparty_id => (string)this[nameof(counterparty_id)];

        [global::System.Configuration.ApplicationScopedSetting]
        public string MainTerminalUri => (string)this[nameof(MainTerminalUri)];

        /// <summary>
        /// Kept as raw text; nothing here checks it or compiles it as a pattern.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string RegexToReplaceToEmptyString => (string)this[nameof(RegexToReplaceToEmptyString)];

        /// <summary>
        /// The port is held as a string, so callers must convert it to a number themselves.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        public string SelfHostedServerPort => (string)this[nameof(SelfHostedServerPort)];

        /// <summary>
        /// IsMainTerminal and PrintInfo are both unboxed as bool, and their default text "False"
        /// converts to false.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool IsMainTerminal => (bool)this[nameof(IsMainTerminal)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool PrintInfo => (bool)this[nameof(PrintInfo)];

        /// <summary>
        /// The four payment type ids are kept as text, not as Guid, so a caller that needs a Guid
        /// must parse it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DefaultCashPaymentTypeId => (string)this[nameof(DefaultCashPaymentTypeId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DefaultNonCashPaymentTypeId => (string)this[nameof(DefaultNonCashPaymentTypeId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DefaultPrepayPaymentTypeId => (string)this[nameof(DefaultPrepayPaymentTypeId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DefaultOtherPaymentTypeId => (string)this[nameof(DefaultOtherPaymentTypeId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string IikoUserPin => (string)this[nameof(IikoUserPin)];

        /// <summary>
        /// The default text "60" becomes the int 60; no unit is stated here.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("60")]
        public int QueueIntervalPeriod => (int)this[nameof(QueueIntervalPeriod)];
    }
}
