/*
 * Entry point of the front plugin. The constructor loads PluginSettings from a JSON file, creates
 * the shared ApiClient when integration is on, and starts a 30-second timer that polls the front's
 * list of external operations. Once the operation named in settings is found under the configured
 * service, the polling timer is disposed and a CheckBeersInfoTimer starts with the configured
 * interval. Static members share the settings service, API client and SQLite database with the
 * rest of the plugin. Everything created goes into one CompositeDisposable, released in Dispose.
 */
using Get.Component.JsonConfig;
using Get.Component.JsonConfig.Abstractions;
using ObriRel.MarkingExternalOperation.Configuration;
using Get.Common.SqlLiteCache;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Attributes.JetBrains;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace ObriRel.MarkingExternalOperation
{
    [PluginLicenseModuleId(21016318)]
    internal sealed class MarkingExternalOperationsPlugin : IFrontPlugin
    {
        /// <summary>
        /// Holds the ApiClient, the polling timer and the CheckBeersInfoTimer; disposing it stops
        /// all of them.
        /// </summary>
        private readonly CompositeDisposable _subscribers;
        /// <summary>
        /// Set in the constructor and read statically elsewhere, so other classes depend on the
        /// plugin having been constructed first.
        /// </summary>
        public static IConfigService<PluginSettings> PluginConfigService { get; private set; }

        /// <summary>
        /// Static initializer, so the database object is created when the type is first used,
        /// before the constructor body runs.
        /// </summary>
        public static readonly SqliteDatabase DatabaseCache = new SqliteDatabase(
            PluginContext.Integration.GetDataStorageDirectoryPath() + "/MarkingProductsCache.db");

        /// <summary>
        /// Stays null when integration is disabled; callers check the same setting before using it.
        /// </summary>
        public static ApiClient ApiClient { get; private set; }


        private readonly Timer _checkExternalOperationChanged;

        public MarkingExternalOperationsPlugin()
        {
            try
            {
                this._subscribers = new CompositeDisposable();

                string pluginConfigPath =
                    Path.Combine(
                        PluginContext.Integration.GetConfigsDirectoryPath(), "PluginSettings.json");

                PluginConfigService =
                    new JsonConfigService<PluginSettings>(pluginConfigPath,
                        new Configuration.ConfigLogWrapper(Resto.Front.Api.PluginContext.Log));

                // Called right after the JSON service is created, before any setting below is
                // read.
                PluginConfigService.TryMigrateSettingsFromDotNetConfig<PluginSettings>(Assembly.GetExecutingAssembly());

                if (PluginConfigService.Get<bool>(s => s.EnableDxBxIntegration))
                {
                    _subscribers.Add(ApiClient = new ApiClient());
                }
                //Timer for Checking
                _checkExternalOperationChanged = new Timer(callback: OnExternalOperationChanged, state: null,
                    dueTime: TimeSpan.Zero, period: TimeSpan.FromSeconds(30));
                // A zero due time fires the first check at once on a thread-pool thread, possibly
                // before the constructor finishes. Registering the timer here disposes it with the
                // plugin if the operation never appears.
                _subscribers.Add(_checkExternalOperationChanged);

                PluginContext.Log.Info($"Products ean codes from config: " + string.Join(",", PluginConfigService.Get<List<string>>(s => s.ProductsEanCodes)));
            }
            catch (Exception e)
            {
                // A failing constructor is only logged, so the plugin loads with whatever static
                // members were set up by then.
                PluginContext.Log.Error($"Got exception in constructor {nameof(MarkingExternalOperationsPlugin)}", e);
            }
        }

        /// <summary>
        /// Timer callback that runs every 30 seconds until the target operation is found.
        /// </summary>
        public void OnExternalOperationChanged(object args)
        {
            try
            {
                var externalOperations = PluginContext.Operations.GetExternalOperations();
                if (externalOperations == null ||
                    !externalOperations.Any())
                {
                    return;
                }

                foreach (var externalOperation in externalOperations)
                {
                    PluginContext.Log.Info("External operation changed:");
                    PluginContext.Log.Info(JsonConvert.SerializeObject(externalOperation));
                    // Both the service name and the operation name must match exactly, with
                    // case-sensitive ordinal comparison.
                    if (!string.Equals(externalOperation.serviceName,
                            PluginConfigService.Get<string>(s => s.ExternalOperationServiceName)
                        ) || !string.Equals(
                            ExternalOperationsService.ExternalDataOperationName,
                            externalOperation.operationName)) continue;

                    PluginContext.Log.Info(
                        $"External operation {ExternalOperationsService.ExternalDataOperationName} is registered from {PluginConfigService.Get<string>(s => s.ExternalOperationServiceName)}, start timer to send beer info with interval {PluginConfigService.Get<int>(s => s.CheckUpdatesTimer)} seconds");

                    // Stored before the timer starts, so its first send already uses this id.
                    ExternalOperationsService.ExternalDataPluginLicenseModuleId = externalOperation.licenseModuleId;
                    _subscribers.Add(new CheckBeersInfoTimer(
                        interval: TimeSpan.FromSeconds(PluginConfigService.Get<int>(s => s.CheckUpdatesTimer))));
                    // Stops further polls. The timer remains in _subscribers, where disposing it
                    // again in Dispose has no effect.
                    _checkExternalOperationChanged?.Dispose();
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Got exception in {nameof(OnExternalOperationChanged)}", e);
            }
        }

        public void Dispose()
        {
            // Cancels the CheckBeersInfoTimer loop, stops the polling timer and releases the API
            // client.
            this._subscribers.Dispose();
        }
    }
}
