/*
 * Declares every configuration parameter of the plugin with its default value, gathers them into
 * one list and hands that list to a ConfigManager together with the JSON config path and the
 * plugin name. The manager's log events are forwarded into the plugin log. Its change events log
 * each modified parameter and copy them into PluginSettingsHelper.ModifiedParameters.
 * PluginSettingsHelper later reads current values from ConfigManager by parameter name and falls
 * back to the values of the fields declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using Get.Component.PluginConfigManager.Exceptions;
using ObriRel.AlfaSBP.Interfaces;
using Resto.Front.Api;

namespace ObriRel.AlfaSBP.Configuration
{
    /// <summary>
    /// Сервис по работе с конфигурацией
    /// </summary>
    public class ConfigService : IConfigService
    {
        /// <summary>
        /// Created in the constructor. Every PluginSettingsHelper getter asks it for the current
        /// value by the same resource-based name used to declare the field.
        /// </summary>
        public ConfigManager ConfigManager;
        /// <summary>
        /// Holds the same parameter objects as the readonly fields below, so a manager working on
        /// this list and code reading the fields refer to identical instances.
        /// </summary>
        public List<IBaseParameter> BaseParameters;

        // Конфигурационные параметры
        public readonly ConfigParameter<ConfigOption> FullLog =
            new ConfigParameter<ConfigOption>(PluginConfigHelper.FullLogParamName,
                PluginSettingsHelper.DefaultBooleanChooser.Last(), false);

        /// <summary>
        /// String parameters start from an empty string, and the PluginSettingsHelper getters treat
        /// an empty value the same as a missing one.
        /// </summary>
        public readonly ConfigParameter<string> BaseAddress =
            new ConfigParameter<string>(
                PluginConfigHelper.BaseAddressName,
                string.Empty);

        public readonly ConfigParameter<string> KeyAlias =
            new ConfigParameter<string>(
                PluginConfigHelper.KeyName,
                string.Empty);

        public readonly ConfigParameter<string> MtlsCertificatePath =
            new ConfigParameter<string>(
                PluginConfigHelper.MtlsCertificatePathName,
                string.Empty);

        public readonly ConfigParameter<string> MtlsCertificatePassword =
            new ConfigParameter<string>(
                PluginConfigHelper.MtlsCertificatePasswordName,
                string.Empty, true);

        public readonly ConfigParameter<string> SigningCertificatePath =
            new ConfigParameter<string>(
                PluginConfigHelper.SigningCertificatePathName,
                string.Empty);

        public readonly ConfigParameter<string> QrHeader =
            new ConfigParameter<string>(
                PluginConfigHelper.QrHeaderName,
                string.Empty);

        public readonly ConfigParameter<string> QrFooter =
            new ConfigParameter<string>(
                PluginConfigHelper.QrFooterName,
                string.Empty);

        public readonly ConfigParameter<string> TermNo =
            new ConfigParameter<string>(
                PluginConfigHelper.TermNoName,
                string.Empty);

        /// <summary>
        /// The default comes from PluginConfigHelper.DefaultQrExpiryTime (3).
        /// PluginSettingsHelper.QrExpiryTime returns this field's value when the configured value
        /// is zero or negative.
        /// </summary>
        public readonly ConfigParameter<int> QrExpiryTime =
            new ConfigParameter<int>(
                PluginConfigHelper.QrExpiryTimeName,
                PluginConfigHelper.DefaultQrExpiryTime);

        /// <summary>
        /// The default comes from PluginConfigHelper.DefaultIntervalSec (4). PluginSettingsHelper
        /// falls back to this field's value when the configured interval is 2 or less.
        /// </summary>
        public readonly ConfigParameter<int> PaymentStatusCheckIntervalSec =
            new ConfigParameter<int>(
                PluginConfigHelper.PaymentStatusCheckIntervalSecName,
                PluginConfigHelper.DefaultIntervalSec);

        public readonly ConfigParameter<string> ExternalOperationsServiceName =
            new ConfigParameter<string>(
                PluginConfigHelper.ExternalOperationsServiceName,
                PluginConfigHelper.ExternalOperationsServiceNameValue);

        public static List<string> ParameterNames;

        /// <summary>
        /// The field initializers above run before this body, so the list built here never contains
        /// null entries.
        /// </summary>
        public ConfigService()
        {
            // Заполнение списка параметров
            BaseParameters = new List<IBaseParameter>
            {
                FullLog,
                BaseAddress,
                KeyAlias,
                MtlsCertificatePath,
                MtlsCertificatePassword,
                QrExpiryTime,
                TermNo,
                ExternalOperationsServiceName,
                QrFooter,
                QrHeader,
                SigningCertificatePath,
                PaymentStatusCheckIntervalSec
            };

            // The list is static, so each new ConfigService overwrites it, and it reflects the
            // most recently constructed instance.
            ParameterNames = BaseParameters.Select(i => i.Name).ToList();

            // Инициализация менеджера конфигурации
            ConfigManager = new ConfigManager(PluginConfigHelper.ConfigPath, PluginConfigHelper.PluginName, BaseParameters);

            // Обработчики событий
            ConfigManager.LogMessage += OnLogMessagePrint;
            // The handlers are attached only after the manager is built, so they see only events
            // raised after this point.
            ConfigManager.ConfigurationChanged += OnConfigurationChanged;
        }

        public void OnConfigurationChanged(object sender, ConfigurationSavedEventArgs e)
        {
            // Each modified parameter is logged at Warn level so that configuration edits stand
            // out in the plugin log.
            e.ModifiedParameters.ForEach(item => { PluginContext.Log.Warn($"[{nameof(ConfigService)}] - Update parameter {item}"); });

            // Создание словаря из измененных параметров
            PluginSettingsHelper.ModifiedParameters = e.ModifiedParameters.ToList();
            var modifiedParametersDict = e.ModifiedParameters
                                          .GroupBy(p => p.Name) // Группировка по имени параметра
                                                                // Создание словаря (имя параметра, последнее значение)
                                          .ToDictionary(g => g.Key, g => g.Last().NewValue?.ToString());
        }

        public void OnLogMessagePrint(object sender, (LogLevel, string, Exception) e)
        {
            // Only Info goes to the Info log. Every other level, warnings included, is written as
            // an error together with the exception carried in the third tuple item.
            if (e.Item1 == LogLevel.Info)
                PluginContext.Log.Info($"[{nameof(ConfigService)}] - {e.Item2}");
            else PluginContext.Log.Error($"[{nameof(ConfigService)}] - {e.Item2}", e.Item3);
        }
    }
}
