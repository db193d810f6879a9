/*
 * Exposes the plugin's application-scoped settings through one synchronized shared instance. Each
 * property reads its value under its own name, so renaming a property changes the configuration
 * key it reads. The defaults apply when the config file has no entry: a local base address, login
 * admin, an empty password and an empty product list.
 */
namespace Get.Plugins.StoreCheck.Properties
{
    /// <summary>The plugin's settings, read from its .dll.config (App.config).</summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to the settings from several threads is
        /// serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("http://localhost:8080")]
        public string BaseUrl => (string)this[nameof(BaseUrl)];

        /// <summary>
        /// ApiClient escapes this value and sends it as the login query parameter.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("admin")]
        public string Login => (string)this[nameof(Login)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("")]
        public string Password => (string)this[nameof(Password)];

        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid IikoStoreId => (global::System.Guid)this[nameof(IikoStoreId)];

        /// <summary>The products (ids) the plugin works with: dishes with assembly charts and goods.</summary>
        [global::System.Configuration.ApplicationScopedSetting]
        [global::System.Configuration.DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Specialized.StringCollection ViewProducts => (global::System.Collections.Specialized.StringCollection)this[nameof(ViewProducts)];
    }
}
