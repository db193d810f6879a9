/*
 * Exposes the fiscal plugin's application-scoped settings as typed read-only properties over the
 * settings base class's indexer. Each value comes from the plugin's configuration file, and the
 * DefaultSettingValue attribute supplies it when the file has no entry. All reads go through the
 * single Default instance.
 */
namespace ObriRel.MongoliaFiscalService.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the one instance, created once with the type, so that reads from
        /// several threads go through a synchronized settings object.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// With no entry in the config file, BaseUrl is the empty string, not null.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string BaseUrl => (string)this[nameof(BaseUrl)];

        /// <summary>
        /// The indexer returns object. The bool cast relies on the settings base converting the
        /// stored text by the property's type, so the attribute's "False" becomes false.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool FullLog => (bool)this[nameof(FullLog)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("VAT free")]
        public string VatFreeName => (string)this[nameof(VatFreeName)];

        /// <summary>
        /// BranchNo, DistrictCode, MerchantTin and PosNo are kept as strings, so a value with
        /// leading zeros, such as the default "001", keeps them.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("001")]
        public string BranchNo => (string)this[nameof(BranchNo)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("3505")]
        public string DistrictCode => (string)this[nameof(DistrictCode)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("37900846788")]
        public string MerchantTin => (string)this[nameof(MerchantTin)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("10011702")]
        public string PosNo => (string)this[nameof(PosNo)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool IsVatIncludedInPrice => (bool)this[nameof(IsVatIncludedInPrice)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("https://api.ebarimt.mn/")]
        public string VatReasonCodeBaseUrl => (string)this[nameof(VatReasonCodeBaseUrl)];
    }
}
