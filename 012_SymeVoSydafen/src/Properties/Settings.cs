/*
 * Exposes the plugin's application-scoped settings as typed, read-only properties on one shared
 * instance. Each getter looks up its key through the ApplicationSettingsBase indexer and unboxes
 * the result to the property's type. The indexer yields the config file's entry, or the
 * DefaultSettingValue text converted to that type when the entry is absent. No property has a
 * setter, so nothing here writes a value back; changes come only from the config file.
 */
namespace SymeVo.Sydafen.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Synchronized returns a thread-safe wrapper around the new instance, so settings can be
        /// read from several threads; Default hands out this one wrapper on every call.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The string key in the indexer must equal the property name; an unknown key makes the
        /// indexer throw instead of falling back to the default. The default text "30" is converted
        /// and unboxed as an int.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public int RequestsTimeoutFromSec {
            get {
                return ((int)(this["RequestsTimeoutFromSec"]));
            }
        }
        
        /// <summary>
        /// Read as plain text; the getter does not check or transform the value.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<iiko-user-pin>")]
        public string IikoUserPin {
            get {
                return ((string)(this["IikoUserPin"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<api-token>")]
        public string SydafenApiToken {
            get {
                return ((string)(this["SydafenApiToken"]));
            }
        }
        
        /// <summary>
        /// Although the name reads like a flag, the setting is held as a string, so callers receive
        /// the text "True" by default rather than a bool and must compare or parse it themselves.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public string IsMainCashDesk {
            get {
                return ((string)(this["IsMainCashDesk"]));
            }
        }
        
        /// <summary>
        /// The default text "1" becomes the int 1; like the other int settings, the value is
        /// unboxed straight from the indexer.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int SendNomenclatureTimeoutFromMin {
            get {
                return ((int)(this["SendNomenclatureTimeoutFromMin"]));
            }
        }
        
        /// <summary>
        /// Returned exactly as configured; the default value ends with a slash, and nothing here
        /// adds or removes one.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://apidev.example/public/")]
        public string Endpoint {
            get {
                return ((string)(this["Endpoint"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int UpdateOrdersTimeoutFromSec {
            get {
                return ((int)(this["UpdateOrdersTimeoutFromSec"]));
            }
        }
        
        /// <summary>
        /// The indexer value is unboxed as a Guid, so the configured text must convert to a Guid.
        /// The same holds for the three Guid settings that follow.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid BonusPaymentId {
            get {
                return ((global::System.Guid)(this["BonusPaymentId"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid ExternalBonusPaymentId {
            get {
                return ((global::System.Guid)(this["ExternalBonusPaymentId"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid ExternalPaymentId {
            get {
                return ((global::System.Guid)(this["ExternalPaymentId"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid FlexibleDiscountId {
            get {
                return ((global::System.Guid)(this["FlexibleDiscountId"]));
            }
        }
        
        /// <summary>
        /// The default text "False" converts to false. This is the only bool setting in this class.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool FullLog {
            get {
                return ((bool)(this["FullLog"]));
            }
        }
    }
}
