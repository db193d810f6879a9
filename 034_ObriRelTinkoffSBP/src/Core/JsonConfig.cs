using System;
using System.IO;
using System.Reflection;
using Get.Component.JsonConfig;
using Get.Component.JsonConfig.Abstractions;
using Resto.Front.Api;

namespace ObriRel.TinkoffSBP.Core
{
    /// <summary>
    /// The plugin's settings, kept in PluginSettings.json in the front's configs directory (values
    /// of the plugin's .dll.config are taken over on first start). Disposing stops watching the file.
    /// </summary>
    public class JsonConfig : IDisposable
    {
        public static IConfigService<PluginSettings> PluginConfigService { get; private set; }

        public JsonConfig()
        {
            var path = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "PluginSettings.json");
            PluginConfigService = new JsonConfigService<PluginSettings>(path, new ConfigLog());
            PluginConfigService.TryMigrateSettingsFromDotNetConfig<PluginSettings>(Assembly.GetExecutingAssembly());
        }

        public void Dispose() => PluginConfigService?.Dispose();

        private class ConfigLog : IConfigLogger
        {
            public void Info(string message) => PluginContext.Log.Info(message);
            public void Warn(string message) => PluginContext.Log.Warn(message);
            public void Error(string message) => PluginContext.Log.Error(message);
            public void Error(string message, Exception exception) => PluginContext.Log.Error(message, exception);
        }
    }

    public class PluginSettings
    {
        public string ExternalOperationsServiceName { get; set; } = "TINKOFF_SBP";
        public string QrHeader { get; set; } = "Header";
        public string QrFooter { get; set; } = "Footer";
        /// <summary>Minutes the QR stays payable; the payment state is polled that long.</summary>
        public int QrExpiryTime { get; set; } = 10;
        /// <summary>PIN of the front user the payments are made as.</summary>
        public string IikoPin { get; set; } = "";
        /// <summary>Payment type of the "SPB Tinkoff" system to use; empty: the first one.</summary>
        public Guid PaymentTypeId { get; set; } = Guid.Empty;
        public string BaseUrl { get; set; } = "https://securepay.tinkoff.ru/v2/";
        public string TerminalKey { get; set; } = "";
        public string Password { get; set; } = "";
        public int RequestTimOutPerSeconds { get; set; } = 30;
        public bool FullLogging { get; set; } = true;
    }
}
