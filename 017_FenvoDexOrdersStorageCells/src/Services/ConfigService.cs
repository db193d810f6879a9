/*
 * Loads the plugin's JSON settings from the front's config directory and validates them on load,
 * on each change notification and on demand. It also passes reads and updates through to the rest
 * of the plugin. Validation replaces each bad value with a fixed default and shows one error per
 * problem. It then calls the config wrapper's Update and throws ConfigSettingsException, so
 * callers learn that defaults were used. The _ignoreUpdates flag makes the next change
 * notification after such an update skip rechecking.
 */
using FenvoDex.OrdersStorageCells.Config;
using FenvoDex.OrdersStorageCells.Data.DTO.Config;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using FenvoDex.OrdersStorageCells.Exceptions;
using FenvoDex.OrdersStorageCells.Properties;
using Resto.Front.Api;
using System;
using System.IO;

namespace FenvoDex.OrdersStorageCells.Services
{
    internal class ConfigService : IConfigService, IDisposable
    {
        private readonly ILog _log;
        private readonly PluginConfig<PluginSettings> _pluginConfig;

        #region Constructors

        public ConfigService(ILog log)
        {
            try
            {
                var configDirectoryPath = PluginContext.Integration.GetConfigsDirectoryPath();
                var configFilePath = Path.Combine(configDirectoryPath, $"{Resources.PluginName}.config.json");
                if (!Directory.Exists(configDirectoryPath))
                {
                    // This exception is not caught by the handler below, so construction fails for
                    // the caller.
                    throw new NullReferenceException("Config directory path \"" + configDirectoryPath + "\" not found.");
                }
                _log = log;
                _pluginConfig = new PluginConfig<PluginSettings>(log, configFilePath);
                _pluginConfig.Changed += OnSettingsChanged;

                _log.Info("Path to config file:\"" + configFilePath + "\"");
                // A ConfigSettingsException from startup validation is shown and logged, and the
                // service is still created.
                CheckSettings();
            }
            catch (ConfigSettingsException e)
            {
                PluginContext.Operations.AddErrorMessage(e.Message, Resources.PluginName);
                PluginContext.Log.Error("Incorrect params in config file.", e);
            }
        }

        #endregion Constructors

        /// <summary>
        /// Checks in a fixed order. A cabinet number of 0 or less becomes 1, and a start or end
        /// index of 0 or less becomes 1. A start above the end resets both to 1, so 5..3 becomes
        /// 1..1. A picking or cooking time of 0 or less becomes 5 minutes. An empty or
        /// over-20-character origin name and an empty external data key get fixed defaults.
        /// </summary>
        public void CheckSettings()
        {
            var settings = _pluginConfig.Get();
            bool applyDefaultToSomeParam = false;
            if (settings.CabinetNumber <= 0)
            {
                PluginContext.Operations.AddErrorMessage(Resources.CabinetNumberBeLessThanOrEqualZero, Resources.PluginName);
                settings.CabinetNumber = 1;
                applyDefaultToSomeParam = true;
            }
            if (settings.CellsStartIndex <= 0 || settings.CellsEndIndex <= 0)
            {
                PluginContext.Operations.AddErrorMessage(Resources.CellIndexesCantBeLessThanZero, Resources.PluginName);
                if (settings.CellsStartIndex <= 0) settings.CellsStartIndex = 1;
                if (settings.CellsEndIndex <= 0) settings.CellsEndIndex = 1;
                applyDefaultToSomeParam = true;
            }
            // Runs after the positive-index fixes, so a range such as 0..0, fixed to 1..1, passes
            // here.
            if (settings.CellsStartIndex > settings.CellsEndIndex)
            {
                PluginContext.Operations.AddErrorMessage(Resources.CellEndIndexCantBeLessStartIndex, Resources.PluginName);
                settings.CellsStartIndex = 1;
                settings.CellsEndIndex = 1;
                applyDefaultToSomeParam = true;
            }
            if (settings.OrderPickingTime <= 0)
            {
                PluginContext.Operations.AddErrorMessage(Resources.TimePackingCantBeLessThanMinute, Resources.PluginName);
                settings.OrderPickingTime = 5;
                applyDefaultToSomeParam = true;
            }
            if (settings.OrderCookingTime <= 0)
            {
                PluginContext.Operations.AddErrorMessage(Resources.TimeOderCookingCantBeLessThanMinute, Resources.PluginName);
                settings.OrderCookingTime = 5;
                applyDefaultToSomeParam = true;
            }
            if (string.IsNullOrEmpty(settings.KioskOrdersOriginName))
            {
                PluginContext.Operations.AddErrorMessage(Resources.KioskOrdersOriginNameCantBeNullOrEmpty, Resources.PluginName);
                settings.KioskOrdersOriginName = "FenvoDex";
                applyDefaultToSomeParam = true;
            }
            // Runs after the empty check, so a name that was just defaulted passes here.
            if (settings.KioskOrdersOriginName.Length > 20)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.MaxStringLengthExceededForOriginNameWithValueAndCurrentLength, settings.KioskOrdersOriginName, settings.KioskOrdersOriginName.Length), Resources.PluginName);
                settings.KioskOrdersOriginName = "FenvoDex";
                applyDefaultToSomeParam = true;
            }
            if (string.IsNullOrEmpty(settings.ExternalDataKey))
            {
                PluginContext.Operations.AddErrorMessage(Resources.ExternalDataKeyCantBeNullOrEmpty, Resources.PluginName);
                settings.ExternalDataKey = "FenvoDex.OrdersStorageCells.ExternalData";
                applyDefaultToSomeParam = true;
            }
            // The flag is set before Update so that the next change event returns early instead of
            // validating again; the throw makes the caller report the defaults.
            if (applyDefaultToSomeParam)
            {
                _ignoreUpdates = true;
                _pluginConfig.Update(currentSettings => UpdateSettings(currentSettings, settings));
                throw new ConfigSettingsException(Resources.AppliedDefaultSettingForSomeParams);
            }
        }

        private void UpdateSettings(PluginSettings currentSettings, PluginSettings newSettings)
        {
            currentSettings = newSettings;
        }

        /// <summary>
        /// Set only by CheckSettings and cleared by the first change event that sees it.
        /// </summary>
        private bool _ignoreUpdates = false;

        /// <summary>
        /// Handles change notifications: re-validates and confirms the update. Any failure,
        /// including the ConfigSettingsException from applied defaults, is logged and shown instead
        /// of escaping the event.
        /// </summary>
        private void OnSettingsChanged(object sender, PluginSettings e)
        {
            try
            {
                if (_ignoreUpdates)
                {
                    _ignoreUpdates = false;
                    return;
                }
                CheckSettings();
                PluginContext.Operations.AddNotificationMessage(Resources.ConfigSettingsSuccessullyUpdated, Resources.PluginName);
            }
            catch (Exception e2)
            {
                _log.Error("Error update settings or check connection.", e2);
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.ErrorUpdateSettingsWithReason, e2.Message), Resources.PluginName);
            }
        }

        /// <summary>
        /// These read and write calls go straight to the config wrapper; none of them re-validate.
        /// </summary>
        public PluginSettings Get()
        {
            return _pluginConfig.Get();
        }

        public V Get<V>(Func<PluginSettings, V> selector)
        {
            return _pluginConfig.Get(selector);
        }

        public void Save()
        {
            _pluginConfig.Save();
        }

        public void Update(Action<PluginSettings> update)
        {
            _pluginConfig.Update(update);
        }

        public void Update<V>(Action<PluginSettings, V> setter, V value)
        {
            _pluginConfig.Update(setter, value);
        }

        #region IDisposable

        public void Dispose()
        {
            _pluginConfig?.Dispose();
        }

        #endregion IDisposable
    }
}
