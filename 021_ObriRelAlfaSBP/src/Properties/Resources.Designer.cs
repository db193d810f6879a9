namespace ObriRel.AlfaSBP.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, используемого этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ObriRel.AlfaSBP.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string BaseAddressName {
            get {
                return ResourceManager.GetString("BaseAddressName", resourceCulture);
            }
        }

        internal static string CertificatesValidationFailed {
            get {
                return ResourceManager.GetString("CertificatesValidationFailed", resourceCulture);
            }
        }
        
        internal static string ErrorInMethod
        {
            get
            {
                return ResourceManager.GetString("ErrorInMethod", resourceCulture);
            }
        }

        internal static string ErrorMTLSCertificateFileNotFound {
            get {
                return ResourceManager.GetString("ErrorMTLSCertificateFileNotFound", resourceCulture);
            }
        }

        internal static string ErrorSigningKeyFileNotFound {
            get {
                return ResourceManager.GetString("ErrorSigningKeyFileNotFound", resourceCulture);
            }
        }

        internal static string ExternalOperationsServiceName {
            get {
                return ResourceManager.GetString("ExternalOperationsServiceName", resourceCulture);
            }
        }

        internal static string ExternalOpsRegistrationError {
            get {
                return ResourceManager.GetString("ExternalOpsRegistrationError", resourceCulture);
            }
        }
        
        internal static string FullLogParam {
            get {
                return ResourceManager.GetString("FullLogParam", resourceCulture);
            }
        }

        internal static string InvalidConfigParams {
            get {
                return ResourceManager.GetString("InvalidConfigParams", resourceCulture);
            }
        }

        internal static string KeyAlias
        {
            get
            {
                return ResourceManager.GetString("KeyAlias", resourceCulture);
            }
        }

        internal static string MtlsCertificatePassword
        {
            get
            {
                return ResourceManager.GetString("MtlsCertificatePassword", resourceCulture);
            }
        }

        internal static string MtlsCertificatePath
        {
            get
            {
                return ResourceManager.GetString("MtlsCertificatePath", resourceCulture);
            }
        }

        internal static string No
        {
            get
            {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }

        internal static string NoActivePaymentTypeError {
            get {
                return ResourceManager.GetString("NoActivePaymentTypeError", resourceCulture);
            }
        }

        internal static string PaymentStatusCheckIntervalSec {
            get {
                return ResourceManager.GetString("PaymentStatusCheckIntervalSec", resourceCulture);
            }
        }

        internal static string PluginStarted {
            get {
                return ResourceManager.GetString("PluginStarted", resourceCulture);
            }
        }

        internal static string PluginStartupError {
            get {
                return ResourceManager.GetString("PluginStartupError", resourceCulture);
            }
        }

        internal static string QrExpiryTime {
            get {
                return ResourceManager.GetString("QrExpiryTime", resourceCulture);
            }
        }
        
        internal static string QrFooter {
            get {
                return ResourceManager.GetString("QrFooter", resourceCulture);
            }
        }

        internal static string QrHeader {
            get {
                return ResourceManager.GetString("QrHeader", resourceCulture);
            }
        }
        
        internal static string SettingsSavedSuccessfullyMessage
        {
            get
            {
                return ResourceManager.GetString("SettingsSavedSuccessfullyMessage", resourceCulture);
            }
        }

        internal static string SigningCertificatePath {
            get {
                return ResourceManager.GetString("SigningCertificatePath", resourceCulture);
            }
        }

        internal static string TerminalId {
            get {
                return ResourceManager.GetString("TerminalId", resourceCulture);
            }
        }

        internal static string Yes
        {
            get
            {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
