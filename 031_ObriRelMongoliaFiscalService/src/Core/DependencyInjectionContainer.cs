/*
 * Builds one static service provider for the plugin and hands out services from it. Initialize
 * must run first. It registers logging, shared JSON options, receipt building and item filtering,
 * two typed HTTP clients, a SQLite file in the plugin's data storage directory, two caches, the
 * VAT reason code form, and the order and cheque singletons, then builds the provider.
 * ResolveService reads that provider, and Dispose releases it.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using Get.Common.SqlLiteCache;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Resto.Front.Api;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Extensions;
using ObriRel.MongoliaFiscalService.Interfaces;
using ObriRel.MongoliaFiscalService.Models;
using ObriRel.MongoliaFiscalService.Services;
using ObriRel.MongoliaFiscalService.Wpf;

namespace ObriRel.MongoliaFiscalService.Core
{
    class DependencyInjectionContainer
    {
        /// <summary>
        /// Stays null until Initialize runs, which is what ResolveService checks.
        /// </summary>
        static IServiceProvider _serviceProvider { get; set; }

        public static void Initialize()
        {
            var services = new ServiceCollection();
            // The factory runs when ILog is first resolved, so PluginContext must be usable by
            // then.
            services.AddSingleton<ILog>(_ => new Services.LogWrapper(PluginContext.Log));
            services.AddJsonOptions();
            services.AddScoped<IReceiptRequestFactory, ReceiptRequestFactory>();
            services.AddScoped<IOrderItemsFilter, OrderItemsFilter>();
            // The base address comes from settings, and new Uri throws if BaseUrl is not an
            // absolute URI. Receipt calls get 30 seconds, against 5 for VAT reason code lookups.
            services.AddHttpClient<IApiClient, ApiClient>(client =>
            {
                client.Timeout = TimeSpan.FromSeconds(30);
                client.BaseAddress = new Uri(Properties.Settings.Default.BaseUrl);
            });
            // The path is built only when the database is first resolved.
            services.AddSingleton<ISqliteDatabase>(_ =>
                new SqliteDatabase(Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(),
                    "MongoliaFiscalService.db")));
            services.AddSingleton<IReceiptCache, ReceiptCache>();
            services.AddSingleton<IVatReasonCodeCache, VatReasonCodeCache>();
            services.AddHttpClient<IVatReasonCodeService, VatReasonCodeService>(client =>
            {
                client.BaseAddress = new Uri(Properties.Settings.Default.VatReasonCodeBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(5);
            });
            services.AddTransient<SelectVatReasonCodeViewModel>();
            services.AddTransient<SelectVatReasonCodeForm>();
            services.AddSingleton<IOrderHandler, OrderHandler>();
            services.AddSingleton<IChequeTaskProcessor, ChequeTaskProcessor>();

            // Registrations made after this build are not seen by the provider.
            _serviceProvider = services.BuildServiceProvider();
        }

        public static T ResolveService<T>()
        {
            if (_serviceProvider is null)
            {
                throw new InvalidOperationException("DI container has not been initialized. Call DIContainer.Initialize before using it.");
            }

            // GetService returns null for an unregistered type, and the next line turns that null
            // into an exception.
            T service = ServiceProviderServiceExtensions.GetService<T>(_serviceProvider);

            return service ?? throw new InvalidOperationException($"Service {typeof(T).Name} not registered");
        }

        /// <summary>
        /// Disposing the provider also disposes the disposable singletons it created.
        /// </summary>
        public static void Dispose()
        {
            (_serviceProvider as IDisposable)?.Dispose();
        }
    }
}
