/*
 * Builds one static service provider for the plugin and exposes it through static methods.
 * Initialize registers the logger, order handlers, status mapper, SQLite-backed caches and the
 * failed-request queue as singletons, plus a typed HTTP client for IApiClient, then builds the
 * provider. ResolveService reads from that provider, so Initialize must run first. Dispose tears
 * the provider down.
 */
using System;
using System.IO;
using System.Net.Http;
using Get.Common.SqlLiteCache;
using ObriRel.WebArrivals.Interfaces;
using ObriRel.WebArrivals.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Newtonsoft.Json.Converters;
using Resto.Front.Api;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Extensions;

namespace ObriRel.WebArrivals.Core
{
    public class DependencyInjectionContainer
    {
        private static IServiceProvider _serviceProvider;

        public static void Initialize()
        {
            var serviceCollection = new ServiceCollection();

            // The factory runs on first resolution, so PluginContext.Log is read then, not when
            // Initialize runs.
            serviceCollection.AddSingleton<ILog>(_ => new LoggerWrapper(PluginContext.Log));
            serviceCollection.AddSingleton<IPluginBackgroundServiceInitializer, PluginBackgroundServiceInitializer>();
            serviceCollection.AddSingleton<IKitchenOrdersHandler, KitchenOrdersHandler>();
            serviceCollection.AddSingleton<IExternalOperationsProvider, ExternalOperationsProvider>();
            serviceCollection.AddSingleton<IOrdersExternalNumberHandler, OrdersExternalNumberHandler>();
            serviceCollection.AddSingleton<IPluginButtons, PluginButtons>();
            serviceCollection.AddSingleton<IKitchenOrderStatusMapper, KitchenOrderStatusMapper>();
            // The factory defers asking for the data storage directory until the database is first
            // resolved.
            serviceCollection.AddSingleton<ISqliteDatabase, SqliteDatabase>(_ =>
            {
                var dataBaseFilePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "WebArrivalsPlugin.db");
                return new SqliteDatabase(dataBaseFilePath);
            });
            serviceCollection.AddSingleton<IKitchenOrdersCache, KitchenOrdersCache>();
            serviceCollection.AddSingleton<IFailedRequestsCache, FailedRequestsCache>();
            serviceCollection.AddSingleton<IFailedRequestsQueue, FailedRequestsQueue>();
            serviceCollection.AddSingleton<IExternalNumberChangedOrdersCache, ExternalNumberChangedOrdersCache>();
            serviceCollection.AddSingleton<IKioskOrdersCache, KioskOrdersCache>();
            // This typed client is created through the HTTP client factory whenever ApiClient is
            // resolved. Requests longer than 10 seconds are cancelled. An empty or relative
            // BaseAddress setting makes the Uri constructor throw at that moment.
            serviceCollection
                .AddHttpClient<IApiClient, ApiClient>(client =>
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    client.BaseAddress = new Uri(Properties.Settings.Default.BaseAddress);
                    client.DefaultRequestHeaders.Add("X-Api-Key", Properties.Settings.Default.ApiKey);
                });
            serviceCollection.AddSingleton<IChequeTaskProcessor, ChequeTaskProcessor>();


            ServiceCollectionExtensions.AddJsonOptions(serviceCollection);

            _serviceProvider = serviceCollection.BuildServiceProvider();
        }

        public static T ResolveService<T>()
        {
            if (_serviceProvider == null)
                throw new InvalidOperationException("DI container has not been initialized. Call DIContainer.Initialize before using it.");

            // The Resto extension is named in full so this call binds to it and not to another
            // GetService extension.
            var service = Resto.Front.Api.Extensions.ServiceProviderExtensions.GetService<T>(_serviceProvider);

            // A null result becomes an exception, so callers never receive null.
            if (service == null) throw new InvalidOperationException($"Service {typeof(T).Name} not registered");

            return service;
        }

        public static void Dispose()
        {
            // Disposing the provider also disposes the IDisposable singletons it created.
            if (_serviceProvider is IDisposable disposable)
                disposable.Dispose();
        }
    }
}
