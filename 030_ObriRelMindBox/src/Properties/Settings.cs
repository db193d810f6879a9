/*
 * Gathers the plugin's configuration as typed, read-only properties of one synchronized shared
 * instance. It covers the payment type and discount ids, the service address and authorization
 * header, the kiosk's contact and endpoint identifiers, a timeout, logging and QR options, a set
 * of property-name strings, and the names of the kiosk operations. Each getter reads the entry
 * stored under its own property name, unboxes it to the declared type, and falls back to the
 * declared default when the config file lacks the entry.
 */
namespace ObriRel.MindBox.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance for thread-safe access; Default always returns this one
        /// wrapper.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        /// <summary>
        /// Guid settings are converted from their string form in the config file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid PaymentTypeId => (global::System.Guid)this[nameof(PaymentTypeId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid FreeDiscountId => (global::System.Guid)this[nameof(FreeDiscountId)];

        /// <summary>
        /// Kept as a string rather than a Uri, so the value is not checked as an address when it is
        /// read.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string BaseUrl => (string)this[nameof(BaseUrl)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string IikoPin => (string)this[nameof(IikoPin)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("MindBox")]
        public string ExternalOperationsServiceName => (string)this[nameof(ExternalOperationsServiceName)];

        /// <summary>
        /// The header name is configured separately from its value, and it defaults to the standard
        /// Authorization header.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Authorization")]
        public string AuthorizationHeaderName => (string)this[nameof(AuthorizationHeaderName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string AuthorizationHeaderValue => (string)this[nameof(AuthorizationHeaderValue)];

        /// <summary>
        /// The contact and endpoint identifiers are independent strings with their own defaults.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("kiosk-1")]
        public string PointOfContactExternalId => (string)this[nameof(PointOfContactExternalId)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Kiosk")]
        public string EndpointId => (string)this[nameof(EndpointId)];

        /// <summary>
        /// Stored as an int, so the config entry must hold a whole number.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("10")]
        public int RequestTimeOut => (int)this[nameof(RequestTimeOut)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Card")]
        public string QrContains => (string)this[nameof(QrContains)];

        /// <summary>
        /// A bool read from the config text; the default turns it off.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("False")]
        public bool FullLogging => (bool)this[nameof(FullLogging)];

        /// <summary>
        /// These property-name settings are plain strings. Because nameof ties each config key to
        /// its property name, renaming a property makes an existing config entry stop applying, and
        /// the default comes back.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("code")]
        public string CodePropName => (string)this[nameof(CodePropName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("systemName")]
        public string MainBalancePropName => (string)this[nameof(MainBalancePropName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Main")]
        public string MainBalanceValue => (string)this[nameof(MainBalanceValue)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("mindboxId")]
        public string MindBoxIdPropName => (string)this[nameof(MindBoxIdPropName)];

        /// <summary>
        /// ProductIdPropName and ExternalIdPropName share the same default, so unless they are
        /// configured apart, they name the same property.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("externalId")]
        public string ProductIdPropName => (string)this[nameof(ProductIdPropName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("externalId")]
        public string ExternalIdPropName => (string)this[nameof(ExternalIdPropName)];

        /// <summary>
        /// The paid-status value is configured as text, like the main-balance value above.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Paid")]
        public string PaidStatusValue => (string)this[nameof(PaidStatusValue)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("externalIdFenvoDex")]
        public string ExternalIdFenvoDexPropName => (string)this[nameof(ExternalIdFenvoDexPropName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("number")]
        public string CardNumberPropName => (string)this[nameof(CardNumberPropName)];

        /// <summary>
        /// Kept as a string even though its default is numeric, so callers get the text and do any
        /// conversion themselves.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("3")]
        public string SecondDrinkProduct => (string)this[nameof(SecondDrinkProduct)];

        /// <summary>
        /// The seven operation-name settings default to distinct names that share one common
        /// prefix, and each can be overridden on its own.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Kiosk.CheckCustomer")]
        public string AuthorizationOperationName => (string)this[nameof(AuthorizationOperationName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Kiosk.GetCustomerInfo")]
        public string GetCustomerOperationName => (string)this[nameof(GetCustomerOperationName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Kiosk.CalculateAuthorizedCart")]
        public string AuthorizedPreorderOperationName => (string)this[nameof(AuthorizedPreorderOperationName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Kiosk.CreateAuthorizedOrder")]
        public string CreateAuthorizedOrderOperationName => (string)this[nameof(CreateAuthorizedOrderOperationName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Kiosk.CalculateAnonymousCart")]
        public string AnonymousPreorderOperationName => (string)this[nameof(AnonymousPreorderOperationName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Kiosk.CreateAnonymousOrder")]
        public string CreateAnonymousOrderOperationName => (string)this[nameof(CreateAnonymousOrderOperationName)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("Kiosk.ChangeOrderStatus")]
        public string ChangeStatusOperationName => (string)this[nameof(ChangeStatusOperationName)];
    }
}
