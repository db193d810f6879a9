/*
 * Exposes the plugin's application-scoped settings as typed, read-only properties of one shared
 * instance. Each property looks up the entry in the .dll.config whose key is its own name, taken
 * through nameof. When the entry is absent, the text in DefaultSettingValue is converted to the
 * property's declared type instead. Strings, ints, bools, a decimal and Guids all come from text
 * this way, and nothing here writes values back.
 */
namespace Get.Plugins.BravaTec.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe wrapper, so host threads that read settings at the
        /// same time don't race on the underlying collection.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every reader shares this instance; values load on first access and are then served from
        /// memory.
        /// </summary>
        public static Settings Default => defaultInstance;

        /// <summary>
        /// Renaming any property here changes its key, so an entry written under the old name is no
        /// longer read and the attribute default is used instead.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("en")]
        public string Accept_Language => (string)this[nameof(Accept_Language)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Auth_Username => (string)this[nameof(Auth_Username)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Auth_Password => (string)this[nameof(Auth_Password)];

        /// <summary>
        /// The attribute default applies only when the config has no Base_Url entry.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1/")]
        public string Base_Url => (string)this[nameof(Base_Url)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Channel_Id => (string)this[nameof(Channel_Id)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Lob_Id => (string)this[nameof(Lob_Id)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Org_Id => (string)this[nameof(Org_Id)];

        /// <summary>
        /// Guid settings are converted from their hyphenated text form by the Guid type converter
        /// before the cast unboxes them.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid BlueWalletPaymentTypeIdForEMenu => (global::System.Guid)this[nameof(BlueWalletPaymentTypeIdForEMenu)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid CardsQRPaymentTypeIdForEMenu => (global::System.Guid)this[nameof(CardsQRPaymentTypeIdForEMenu)];

        /// <summary>
        /// Read as one string exactly as written in the config; this class does no splitting or
        /// trimming.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string CardPaymentTypesNamesForTips => (string)this[nameof(CardPaymentTypesNamesForTips)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string DefaultCardExpDate => (string)this[nameof(DefaultCardExpDate)];

        /// <summary>
        /// Boolean text is parsed without regard to case, so True, true and TRUE all read as true;
        /// the default here is false.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool EBillPrint => (bool)this[nameof(EBillPrint)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string EmployeeIdForEMenu => (string)this[nameof(EmployeeIdForEMenu)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string EmployeeNameForEMenu => (string)this[nameof(EmployeeNameForEMenu)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string EntityCode => (string)this[nameof(EntityCode)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1/")]
        public string ExternalDB_Base_Url => (string)this[nameof(ExternalDB_Base_Url)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://127.0.0.1/")]
        public string ExternalDbEmployeeBaseUrl => (string)this[nameof(ExternalDbEmployeeBaseUrl)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string FakeProductSkuForGetEmployeeDiscount => (string)this[nameof(FakeProductSkuForGetEmployeeDiscount)];

        /// <summary>
        /// Like the other strings, this is returned as stored, and its contents are not parsed
        /// here.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string GiftCertificateTypes => (string)this[nameof(GiftCertificateTypes)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string ManualCardTypes => (string)this[nameof(ManualCardTypes)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string MultiDiscountSapReasonCode => (string)this[nameof(MultiDiscountSapReasonCode)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string MultiDiscountSapTypeCode => (string)this[nameof(MultiDiscountSapTypeCode)];

        /// <summary>
        /// Reads as the int 2 when absent; the (int) cast unboxes the value the base class has
        /// already converted to int.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("2")]
        public int NumberOfDecimalPlaces => (int)this[nameof(NumberOfDecimalPlaces)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string POS_Id => (string)this[nameof(POS_Id)];

        /// <summary>
        /// An absent entry gives 5; text that is not a whole number can't become this int.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("5")]
        public int PopUpClosingTimeout => (int)this[nameof(PopUpClosingTimeout)];

        /// <summary>
        /// Defaults to true, unlike EBillPrint, the only other bool here, which defaults to false.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("True")]
        public bool PriceIncludesVAT => (bool)this[nameof(PriceIncludesVAT)];

        /// <summary>
        /// Like every Guid setting here, it takes the attribute default when the entry is missing.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid RemovableModifierFolderId => (global::System.Guid)this[nameof(RemovableModifierFolderId)];

        /// <summary>
        /// Reads as the int 30 when no entry exists.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("30")]
        public int RequestTimeoutSeconds => (int)this[nameof(RequestTimeoutSeconds)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid RoundingBalancePaymentMethodId => (global::System.Guid)this[nameof(RoundingBalancePaymentMethodId)];

        /// <summary>
        /// This is the only decimal setting: the text 1 becomes the decimal 1 and the cast unboxes
        /// it, so a config value must be decimal text.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("1")]
        public decimal RoundingPrecision => (decimal)this[nameof(RoundingPrecision)];

        /// <summary>
        /// Reads as 12 when absent.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("12")]
        public int SaleOrReturnID => (int)this[nameof(SaleOrReturnID)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid ServiceCharge => (global::System.Guid)this[nameof(ServiceCharge)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string TipsDishSku => (string)this[nameof(TipsDishSku)];

        /// <summary>
        /// Reads as 9000 when absent; because it is an int, values outside the Int32 range can't be
        /// stored here.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("9000")]
        public int WaiterWebServerPort => (int)this[nameof(WaiterWebServerPort)];

        /// <summary>
        /// The Wallets_ strings follow the same rule and are read from the config under their exact
        /// names, underscore included.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Wallets_TerminalId => (string)this[nameof(Wallets_TerminalId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Wallets_User => (string)this[nameof(Wallets_User)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Wallets_Pass => (string)this[nameof(Wallets_Pass)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Wallets_ForwardingEntityId => (string)this[nameof(Wallets_ForwardingEntityId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Wallets_ForwardingEntityPassword => (string)this[nameof(Wallets_ForwardingEntityPassword)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string YellowBarcodePrefix => (string)this[nameof(YellowBarcodePrefix)];

        /// <summary>
        /// Like every setting here, this can change only by editing the config, since the property
        /// has no setter.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string IikoUserPin => (string)this[nameof(IikoUserPin)];
    }
}
