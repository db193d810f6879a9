using System;
using System.IO;
using System.Reflection;
using Get.Component.PluginConfigManager.Exceptions;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.Core;
using ObriRel.AlfaSBP.Interfaces;
using ObriRel.AlfaSBP.Properties;
using Resto.Front.Api;

namespace ObriRel.AlfaSBP.Configuration
{
    /// <summary>
    /// Класс с данными конфига
    /// </summary>
    public class PluginConfigHelper
    {
        /// <summary>
        /// Fallback value for the external operations service name, used as the default of that
        /// parameter in ConfigService when nothing is configured.
        /// </summary>
        public const string ExternalOperationsServiceNameValue = "SBP";

        public static string PluginName => "AlfaSBPPlugin";

        /// <summary>
        /// Directory of the executing plug-in assembly, so it follows wherever the assembly is
        /// loaded from.
        /// </summary>
        public static string PluginPath => Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public static string Version => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// Имя Конфиг файла
        /// </summary>
        public static string ConfigName => $"{PluginName}.Config";

        /// <summary>
        /// Путь к Конфиг файлу
        /// </summary>
        public static string ConfigPath => Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), $"{ConfigName}.json");

        /// <summary>
        /// Параметр полного лога
        /// </summary>
        public static string FullLogParamName => Resources.FullLogParam;


        public static string ExternalOperationsServiceName => Resources.ExternalOperationsServiceName;

        /// <summary>
        /// Параметр базового адреса API
        /// </summary>
        public static string BaseAddressName => Resources.BaseAddressName;

        /// <summary>
        /// Параметр алиаса ключа
        /// </summary>
        public static string KeyName => Resources.KeyAlias;

        /// <summary>
        /// Параметр пути к клиентскому сертификату для mTLS.
        /// </summary>
        public static string MtlsCertificatePathName => Resources.MtlsCertificatePath;

        /// <summary>
        /// Параметр пароля для клиентского сертификата mTLS.
        /// </summary>
        public static string MtlsCertificatePasswordName => Resources.MtlsCertificatePassword;

        public static string QrExpiryTimeName => Resources.QrExpiryTime;

        /// <summary>
        /// Default QR lifetime used by ConfigService when the configured value is missing or not
        /// positive.
        /// </summary>
        public static int DefaultQrExpiryTime => 3;

        public static string TermNoName => Resources.TerminalId;

        public static string SigningCertificatePathName => Resources.SigningCertificatePath;

        public static string QrFooterName => Resources.QrFooter;

        public static string QrHeaderName => Resources.QrHeader;

        public static string PaymentStatusCheckIntervalSecName => Resources.PaymentStatusCheckIntervalSec;

        /// <summary>
        /// Default status poll interval; the settings getter falls back to the ConfigService
        /// parameter for values of 2 or less.
        /// </summary>
        public static int DefaultIntervalSec => 4; // Значение по умолчанию 4 секунды
    }
}
