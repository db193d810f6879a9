/*
 * Exposes the plugin's application-scoped configuration through one shared instance. Each property
 * reads its value by name from the settings store and falls back to the default in its attribute
 * when the configuration has none. There are no setters, so the values are read-only at runtime.
 * ApiClient copies BaseUrl, Token and the timeout into fields once per client instance.
 */
namespace ObriRel.PremiumBonus.Properties 
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.13.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized wraps the instance so that access from several threads is serialized.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12344321")]
        public string IikoPin {
            get {
                return ((string)(this["IikoPin"]));
            }
        }

        /// <summary>
        /// Read as seconds; ApiClient raises anything below 5 to 5.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int RequestTimOutPerSeconds {
            get {
                return ((int)(this["RequestTimOutPerSeconds"]));
            }
        }
        
        /// <summary>
        /// ApiClient appends endpoint names directly to this value, so it has to end with a slash,
        /// as the default does.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://api.premiumbonus.su/v2/")]
        public string BaseUrl {
            get {
                return ((string)(this["BaseUrl"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid PaymentTypeId {
            get {
                return ((global::System.Guid)(this["PaymentTypeId"]));
            }
        }
        
        /// <summary>
        /// Sent verbatim as the Authorization header by ApiClient.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("token от партнера PremiumBonus")]
        public string Token {
            get {
                return ((string)(this["Token"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("PremiumBonus")]
        public string ExternalOperationsServiceName {
            get {
                return ((string)(this["ExternalOperationsServiceName"]));
            }
        }
    }
}
