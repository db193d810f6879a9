using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Configuration;

namespace ObriRel.SyveTor.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.6.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)SettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get
            {
                return Settings.defaultInstance;
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("YOUR_PIN")]
        public string IikoPin
        {
            get
            {
                return (string)this["IikoPin"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("YOUR_PRIVATE_KEY")]
        public string PrivateKey
        {
            get
            {
                return (string)this["PrivateKey"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("0")]
        public int EstablishmentId
        {
            get
            {
                return (int)this["EstablishmentId"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("5000")]
        public int RequestTimOutPerMilliseconds
        {
            get
            {
                return (int)this["RequestTimOutPerMilliseconds"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("https://test3.syvetor.net/")]
        public string BaseUrl
        {
            get
            {
                return (string)this["BaseUrl"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("True")]
        public bool FullLogging
        {
            get
            {
                return (bool)this["FullLogging"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("1.5")]
        public string ApiVersion
        {
            get
            {
                return (string)this["ApiVersion"];
            }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("SyveTor")]
        public string ExternalOperationsServiceName
        {
            get
            {
                return (string)this["ExternalOperationsServiceName"];
            }
        }

        public Settings()
        {
        }
    }
}
