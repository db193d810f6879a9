using System;
using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace ObriRel.BraroTor.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.12.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("<pin>")]
        public string IikoPin
        {
            get { return (string)this["IikoPin"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("0")]
        public int QrSize
        {
            get { return (int)this["QrSize"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("Header")]
        public string QrHeader
        {
            get { return (string)this["QrHeader"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("Footer")]
        public string QrFooter
        {
            get { return (string)this["QrFooter"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("BRAROTOR")]
        public string ExternalOperationsServiceName
        {
            get { return (string)this["ExternalOperationsServiceName"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("<user-login>")]
        public string UserLogin
        {
            get { return (string)this["UserLogin"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("https://203.0.113.10:7606/eis-app/eis-rs/businessPaymentService/")]
        public string BaseUrl
        {
            get { return (string)this["BaseUrl"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("30")]
        public int RequestTimOutPerSeconds
        {
            get { return (int)this["RequestTimOutPerSeconds"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("a11fc47b-8ae4-47ab-9564-8ac4af1faf76")]
        public Guid PaymentTypeId
        {
            get { return (Guid)this["PaymentTypeId"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("True")]
        public bool FullLogging
        {
            get { return (bool)this["FullLogging"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("10")]
        public int QrExpiryTime
        {
            get { return (int)this["QrExpiryTime"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("<merchant-id>")]
        public string MerchantId
        {
            get { return (string)this["MerchantId"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("<account>")]
        public string Account
        {
            get { return (string)this["Account"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("01")]
        public string TemplateVersion
        {
            get { return (string)this["TemplateVersion"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("02")]
        public string QrcType
        {
            get { return (string)this["QrcType"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("C:\\Projects\\sbp-mirorel-briraria\\ObriRel.BraroTor\\cert\\client_cert.pfx")]
        public string CertificatePath
        {
            get { return (string)this["CertificatePath"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("<certificate-password>")]
        public string PasswordCertificate
        {
            get { return (string)this["PasswordCertificate"]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode()]
        [DefaultSettingValue("C:\\Projects\\sbp-mirorel-briraria\\ObriRel.BraroTor\\cert\\Ключ для шифрования блока ЭЦП\\selfSignedKey.pem")]
        public string PrivateKeyPath
        {
            get { return (string)this["PrivateKeyPath"]; }
        }
    }
}
