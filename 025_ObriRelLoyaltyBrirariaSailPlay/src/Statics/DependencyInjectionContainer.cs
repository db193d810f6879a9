/*
 * Holds one process-wide service provider for the plugin. Initialize registers the logger, the
 * response helper, the typed HTTP API client with its base address from settings, the discount
 * helper and the operation processor, then builds the provider. GetService<T> and GetService(Type)
 * resolve from it and throw InvalidOperationException until Initialize has run. The generic
 * overload returns null for an unregistered type, while the Type overload throws. Dispose releases
 * the provider and the disposable services it created, but leaves the field set.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Loyalty;
using ObriRel.Loyalty.Briraria.SailPlay.ApiClient;
using ObriRel.Loyalty.Briraria.SailPlay.Helpers;
using ObriRel.Loyalty.Briraria.SailPlay.Interfaces;
using ObriRel.Loyalty.Briraria.SailPlay.Processors;
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using ObriRel.Loyalty.Briraria.SailPlay.Services;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;

namespace ObriRel.Loyalty.Briraria.SailPlay.Statics
{
    public static class DependencyInjectionContainer
    {
        private static IServiceProvider _serviceProvider;

        public static void Initialize()
        {
            var services = new ServiceCollection();
            // The factory runs on first resolve, so PluginContext.Log must be available by then.
            services.AddSingleton<IPluginLogger>(_ => new LogService(PluginContext.Log));
            services.AddSingleton<IExternalProcessorHelper, ExternalProcessorHelper>();
            // AddHttpClient registers ApiClient as transient: each resolve gets a new ApiClient
            // over a factory-managed HttpClient, and this lambda reads the base address from
            // settings each time one is created.
            services.AddHttpClient<IApiClient, ApiClient.ApiClient>(client =>
            {
                client.BaseAddress = new Uri(Settings.Default.BaseAddress);
            });
            services.AddSingleton<IDiscountHelper, DiscountHelper>();
            services.AddSingleton<ExternalOperationProcessor>();
            // Forwarding to the concrete singleton makes both registrations return the same
            // instance.
            services.AddSingleton<ILoyaltyExternalOperationsProcessor>(sp =>
                sp.GetRequiredService<ExternalOperationProcessor>());

            _serviceProvider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Получить сервис из контейнера зависимостей.
        /// </summary>
        /// <typeparam name="T">Тип сервиса.</typeparam>
        /// <returns>Возвращает запрошенный сервис.</returns>
        public static T? GetService<T>()
        {
            if (_serviceProvider is not null)
            {
                // Unlike the Type overload, this returns default instead of throwing when the
                // service is not registered.
                return _serviceProvider.GetService<T>();
            }

            throw new InvalidOperationException(
                $"DI container has not been initialized. Call DIContainer.Initialize before using it.");
        }

        public static object GetService(Type serviceType)
        {
            if (_serviceProvider is not null)
            {
                return _serviceProvider.GetRequiredService(serviceType);
            }

            throw new InvalidOperationException($"DI container has not been initialized.");
        }
        
        /// <summary>
        /// Очистить сервисы, если контейнер поддерживает IDisposable.
        /// </summary>
        public static void Dispose()
        {
            // Has no effect before Initialize, when the field is still null.
            if (_serviceProvider is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
}
