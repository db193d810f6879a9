/*
 * Starts the plugin by building one shared disposable set that holds the database, the
 * product-update timer and the button handler, then checks the configuration settings one by one.
 * Failures are handled by exception type. A settings-printing failure shows an error and is
 * logged. A configuration failure dumps all setting data, is logged and shuts the plugin down. Any
 * other error shows a support message and shuts it down. Dispose releases the whole set.
 */
using SymeVo.RalreRex.DB;
using SymeVo.RalreRex.Exceptions;
using SymeVo.RalreRex.Extensions;
using SymeVo.RalreRex.Handlers;
using SymeVo.RalreRex.Helpers;
using SymeVo.RalreRex.Properties;
using SymeVo.RalreRex.Timers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System;
using System.Reactive.Disposables;

namespace SymeVo.RalreRex
{
    [PluginLicenseModuleId(21016318)]
    class RalreRexPlugin : IFrontPlugin
    {
        /// <summary>
        /// Dispose tolerates this being null, which is the case when one of the three constructors
        /// throws before the assignment completes.
        /// </summary>
        private static CompositeDisposable _subs;


        public RalreRexPlugin()
        {
            try
            {
                // The components are constructed and held in the set before any setting is
                // checked, so they already exist when a check fails; the catches below do not
                // dispose them.
                _subs = new CompositeDisposable
                {
                    new FlowerShopDb(),
                    new UpdateProductsTimer(),
                    new ButtonsHandler()
                };

                // The checks run in this order and the first false one throws, so later settings
                // are not checked on that start.
                if (!PluginSettingsHelper.FolderCreated)
                    throw new ConfigSettingsException($"Folder with id {Settings.Default.Folder} not found. Create folder, set id and try again.");

                if (!PluginSettingsHelper.PlaceTypeCorrect)
                    throw new ConfigSettingsException("Place type not found of incorrect.");

                if (!PluginSettingsHelper.PingSuccess)
                    throw new ConfigSettingsException("Ping to server error. Check settings in configuration file and ethernet connection.");

                if (!PluginSettingsHelper.MeasureUnitCorrect)
                    throw new ConfigSettingsException("Measure unit not found.");

                if (!PluginSettingsHelper.UpdateTimeProductsCorrect)
                    throw new ConfigSettingsException("Timeout for update products incorrect.");

                if (!PluginSettingsHelper.DefaultNameCorrect)
                    throw new ConfigSettingsException("Default name for product incorrect.");

                if (!PluginSettingsHelper.TaxCategoryCorrect)
                    throw new ConfigSettingsException("Tax category not found of incorrect.");


                // Reached only when every check passed.
                PluginContext.Operations.AddNotificationMessage("SymeVo.RalreRex - успешно запущен.", "SymeVo.RalreRex");
            }
            catch (PrintSettingsException ex)
            {
                // This path does not call Shutdown, so the plugin stays loaded after the error is
                // reported.
                PluginContext.Operations.AddErrorMessage($"Ошибка, при попытке печати одной из настроек в лог.\n{ex.Message}", "SymeVo.RalreRex");
                PluginContext.Log.Error(ex);
            }
            catch (ConfigSettingsException ex)
            {
                // No popup is shown on this path; the settings dump and the log carry the details.
                PluginSettingsHelper.PrintAllDataForSetting();
                PluginContext.Log.Error(ex);
                PluginContext.Shutdown();
            }
            catch (Exception ex)
            {
                PluginContext.Operations.AddErrorMessage("Не удалось запустить плагин, обратитесь в техническую поддержку.", "SymeVo.RalreRex");
                PluginContext.Log.Error(ex);
                PluginContext.Shutdown();
            }
        }


        public void Dispose() => _subs?.Dispose();
    }
}
