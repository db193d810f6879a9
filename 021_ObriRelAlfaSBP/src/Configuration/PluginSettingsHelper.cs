/*
 * Exposes the plugin settings as static properties. Each getter resolves the ConfigService from
 * the dependency container on every read and asks its ConfigManager for the current value by the
 * parameter's name. When that value is missing, empty or out of range, the getter returns the
 * value of the matching ConfigService field instead. CheckModifiedParams uses these getters to
 * verify the required settings, then reloads the mTLS certificate provider and the request signer,
 * and records the combined outcome in the static IsConfigValid flag. ModifiedParameters is filled
 * by ConfigService when the configuration changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.PluginConfigManager;
using Get.Component.PluginConfigManager.Events;
using ObriRel.AlfaSBP.ApiClient.Interfaces;
using ObriRel.AlfaSBP.Core;
using ObriRel.AlfaSBP.Interfaces;
using ObriRel.AlfaSBP.Properties;
using Resto.Front.Api;

namespace ObriRel.AlfaSBP.Configuration
{
    /// <summary>
    /// Класс с настройками конфигурации
    /// </summary>
    public class PluginSettingsHelper
    {
        // Переменные для наведения порядка
        public static List<ModifiedParameter> ModifiedParameters { get; set; } = new List<ModifiedParameter>();

        /// <summary>
        /// Starts as true, so any code reading it before CheckModifiedParams has run sees the
        /// configuration as valid. CheckModifiedParams resets it to true and then clears it on the
        /// first failure it finds.
        /// </summary>
        public static bool IsConfigValid = true;

        public static List<ConfigOption> DefaultBooleanChooser
        {
            // A new option list is built on every access. ConfigService's FullLog declaration
            // takes the last element of that list as its default.
            get => ConfigParameter<ConfigOption>.CreateDefaultBooleanOptions(Resources.Yes, Resources.No);
        }

        /// <summary>
        /// Параметр вывода полного лога
        /// </summary>
        public static bool FullLog
        {
            get
            {
                // The explicit cast to the concrete ConfigService throws InvalidCastException if
                // the container returns another IConfigService implementation. The same lookup is
                // repeated in every getter below, so each value is read fresh from the manager.
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();

                var fullLog = configService.ConfigManager.GetParameter<ConfigOption>(PluginConfigHelper.FullLogParamName);
                // Returns false when the parameter is missing. Otherwise the string form of the
                // chosen option's Id goes through bool.Parse, which accepts only "True" or "False"
                // (in any case) and throws FormatException for anything else.
                return fullLog != null && bool.Parse(fullLog.Value.Id.ToString());
            }
        }

        /// <summary>
        /// Базовый URL API Альфа-Банка
        /// </summary>
        public static string BaseAddress
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var baseAddress = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.BaseAddressName);
                // An empty configured value is treated as not set. Because the fallback field was
                // created with an empty default, the result can still be empty, and
                // GetConfigErrors reports that case.
                if (baseAddress == null || string.IsNullOrEmpty(baseAddress.Value))
                {
                    return configService.BaseAddress.Value;
                }
                return baseAddress.Value;
            }
        }

        /// <summary>
        /// Время действия QR-кода
        /// </summary>
        public static int QrExpiryTime
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var timeout = configService.ConfigManager.GetParameter<int>(PluginConfigHelper.QrExpiryTimeName);
                // Zero and negative values are rejected. For example, a configured 0 falls back to
                // the ConfigService field, which was created with 3, while a configured 5 is
                // returned as is.
                if (timeout == null || timeout.Value <= 0)
                    return configService.QrExpiryTime.Value;
                return timeout.Value;
            }
        }

        /// <summary>
        /// Время проверки статуса оплаты
        /// </summary>
        public static int PaymentStatusCheckIntervalSec
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var timeout = configService.ConfigManager.GetParameter<int>(PluginConfigHelper.PaymentStatusCheckIntervalSecName);
                // The cut-off here is 2, not 0. A configured 1 or 2 falls back to the
                // ConfigService field, which was created with 4, while a configured 3 is used
                // unchanged.
                if (timeout == null || timeout.Value <= 2)
                    return configService.PaymentStatusCheckIntervalSec.Value;
                return timeout.Value;
            }
        }

        /// <summary>
        /// ID Терминала
        /// </summary>
        public static string TermNo
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var termNo = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.TermNoName);
                // The terminal number is not checked by GetConfigErrors, so an empty result from
                // this getter is not reported as a configuration error.
                if (termNo == null || string.IsNullOrEmpty(termNo.Value))
                {
                    return configService.TermNo.Value;
                }
                return termNo.Value;
            }
        }

        /// <summary>
        /// Алиас ключа
        /// </summary>
        public static string KeyAlias
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var key = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.KeyName);
                if (key == null || string.IsNullOrEmpty(key.Value))
                {
                    return configService.KeyAlias.Value;
                }
                return key.Value;
            }
        }

        /// <summary>
        /// Параметр пути к клиентскому сертификату для mTLS.
        /// </summary>
        public static string MtlsCertificatePath
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var path = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.MtlsCertificatePathName);
                if (path == null || string.IsNullOrEmpty(path.Value))
                {
                    return configService.MtlsCertificatePath.Value;
                }
                return path.Value;
            }
        }

        /// <summary>
        /// Параметр пути к файлу закрытого ключа для подписи запросов.
        /// </summary>
        public static string SigningCertificatePath
        {
            get
            {
                // The signing path is read the same way as the mTLS path, but it is validated only
                // through the signer's ReloadAndValidate in CheckModifiedParams, not by
                // GetConfigErrors.
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var path = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.SigningCertificatePathName);
                if (path == null || string.IsNullOrEmpty(path.Value))
                {
                    return configService.SigningCertificatePath.Value;
                }
                return path.Value;
            }
        }

        public static string QrFooter
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var qrFooter = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.QrFooterName);
                if (qrFooter == null || string.IsNullOrEmpty(qrFooter.Value))
                {
                    return configService.QrFooter.Value;
                }
                return qrFooter.Value;
            }
        }

        public static string QrHeader
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var qrHeader = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.QrHeaderName);
                if (qrHeader == null || string.IsNullOrEmpty(qrHeader.Value))
                {
                    return configService.QrHeader.Value;
                }
                return qrHeader.Value;
            }
        }

        /// <summary>
        /// Параметр пароля для клиентского сертификата mTLS.
        /// </summary>
        public static string MtlsCertificatePassword
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                var password = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.MtlsCertificatePasswordName);
                if (password == null || string.IsNullOrEmpty(password.Value))
                {
                    return configService.MtlsCertificatePassword.Value;
                }
                return password.Value;
            }
        }

        /// <summary>
        /// Имя сервиса внешних операций по СБП
        /// </summary>
        public static string ExternalOperationsServiceName
        {
            get
            {
                var configService = (ConfigService)DependencyInjectionContainer.GetService<IConfigService>();
                // The fallback field was created with
                // PluginConfigHelper.ExternalOperationsServiceNameValue, so an unset value
                // resolves to "SBP".
                var password = configService.ConfigManager.GetParameter<string>(PluginConfigHelper.ExternalOperationsServiceName);
                if (password == null || string.IsNullOrEmpty(password.Value))
                {
                    return configService.ExternalOperationsServiceName.Value;
                }
                return password.Value;
            }
        }

        /// <summary>
        /// Runs in two stages: first the required-value check, then certificate reloading. It
        /// returns false if either stage fails and also stores the outcome in IsConfigValid.
        /// </summary>
        public static bool CheckModifiedParams()
        {
            try
            {
                IsConfigValid = true;
                // Each property read inside GetConfigErrors goes back to the DI container and the
                // manager, so validation always uses the latest saved values.
                var errors = GetConfigErrors();
                if (errors.Any())
                {
                    // The entries are nameof identifiers of PluginConfigHelper members, not the
                    // localized parameter names. For example, an empty base address and an empty
                    // key alias give "BaseAddressName, KeyName".
                    var invalidParams = string.Join(", ", errors);
                    var message = string.Format(Resources.InvalidConfigParams, invalidParams);
                    var logMessage = "Configuration validation failed: " +
                                     invalidParams +
                                     $"Please correct the settings in Add-ons -> {PluginConfigHelper.PluginName}";
                    PluginContext.Operations.AddErrorMessage(message, PluginConfigHelper.PluginName);
                    PluginContext.Log.Error(logMessage);
                    IsConfigValid = false;
                    // Returning here skips the certificate reload, so certificates are loaded only
                    // when all four required strings are present.
                    return false;
                }

                var certProvider = DependencyInjectionContainer.GetService<IMtlsCertificateProvider>();
                var signer = DependencyInjectionContainer.GetService<IRequestSigner>();
                var mtls = certProvider.ReloadAndValidate();
                // Both reloads run before the check, so the signer is reloaded even when the mTLS
                // certificate has already failed.
                var signcert = signer.ReloadAndValidate();
                if (!mtls || !signcert)
                {
                    IsConfigValid = false;
                }

                return IsConfigValid;
            }
            catch (Exception e)
            {
                // Any exception, including one from the DI lookup or a reload, leaves the
                // configuration marked invalid.
                IsConfigValid = false; // Устанавливаем флаг в false при ошибке
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.ErrorInMethod, nameof(CheckModifiedParams)), e.Message);
                PluginContext.Log.Error("Error in CheckModifiedParams", e);
                return false;
            }
        }

        /// <summary>
        /// Проверка значений из конфига, на валидность
        /// </summary>
        /// <returns>Список имён невалидных параметров
        /// (пустой при отсутствии ошибок)</returns>
        private static List<string> GetConfigErrors()
        {
            // Only the base address, key alias, mTLS certificate path and mTLS password are
            // required here. Each empty one adds its entry, so four empty values give a list of
            // four.
            try
            {
                var invalidParams = new List<string>();
                if (string.IsNullOrEmpty(BaseAddress))
                {
                    invalidParams.Add(nameof(PluginConfigHelper.BaseAddressName));
                }
                if (string.IsNullOrEmpty(KeyAlias))
                {
                    invalidParams.Add(nameof(PluginConfigHelper.KeyName));
                }
                if (string.IsNullOrEmpty(MtlsCertificatePath))
                {
                    invalidParams.Add(nameof(PluginConfigHelper.MtlsCertificatePathName));
                }
                if (string.IsNullOrEmpty(MtlsCertificatePassword))
                {
                    invalidParams.Add(nameof(PluginConfigHelper.MtlsCertificatePasswordName));
                }
                return invalidParams;
            }
            catch (System.Exception e)
            {
                PluginContext.Log.Info($"{e}");
                PluginContext.Operations.AddErrorMessage("Непредвиденная ошибка. Подробности смотри в логе плагина ", PluginConfigHelper.PluginName);
                // An empty list is returned after an exception, and CheckModifiedParams treats
                // that the same as "no errors" and goes on to the certificate checks.
                return new List<string>();
            }
        }
    }
}
