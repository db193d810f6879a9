namespace ObriRel.Loyalty.Briraria.Brilenor.Properties
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ObriRel.Loyalty.Briraria.Brilenor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Оплата бонусами на киоске недоступна: типы оплат не совместимы. Обратитесь, пожалуйста, к менеджеру.
        /// </summary>
        internal static string BonusPaymentUnavailable {
            get {
                return ResourceManager.GetString("BonusPaymentUnavailable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Не удалось зарегистрировать внешние операции: в настройках плагина не задано имя сервиса.
        /// </summary>
        internal static string ExternalOpsRegistrationError {
            get {
                return ResourceManager.GetString("ExternalOpsRegistrationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Нет активного типа оплаты с платёжной системой {0}, плагин лояльности работать не будет.
        /// </summary>
        internal static string NoActivePaymentTypeError {
            get {
                return ResourceManager.GetString("NoActivePaymentTypeError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Плагин лояльности Tseh85 запущен.
        /// </summary>
        internal static string PluginStartedNotification {
            get {
                return ResourceManager.GetString("PluginStartedNotification", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Не удалось получить токен сервиса лояльности. Перезапустите плагин.
        /// </summary>
        internal static string TokenRetrievalError {
            get {
                return ResourceManager.GetString("TokenRetrievalError", resourceCulture);
            }
        }
    }
}
