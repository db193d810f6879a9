/*
 * Builds one process-wide service provider and exposes static lookups into it. Initialize must run
 * first: it registers the logger wrapper, the typed HTTP API client, the helpers and the
 * operations processor, then stores the built provider in a static field. Both GetService
 * overloads check that field before resolving, and Dispose releases the provider when it is
 * disposable.
 */
using System;
using ObriRel.Loyalty.Briraria.Brilenor.ApiClient;
using ObriRel.Loyalty.Briraria.Brilenor.Core;
using ObriRel.Loyalty.Briraria.Brilenor.Properties;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;

namespace ObriRel.Loyalty.Briraria.Brilenor
{
    public static class DependencyInjectionContainer
    {
        private static IServiceProvider _serviceProvider;

        public static void Initialize()
        {
            var serviceCollection = new ServiceCollection();

            // Регистрация сервисов
            serviceCollection.AddSingleton<IPluginLogger>(_ => new LogWrapper(PluginContext.Log));
            // The base address is read from settings once, when the client is configured, and
            // relative paths such as cashdesk/client/info used by the processor resolve against
            // it.
            serviceCollection.AddHttpClient<IApiClient, ApiClient.ApiClient>(client => client.BaseAddress = new Uri(Settings.Default.BaseAddress));

            serviceCollection.AddSingleton<IExternalProcessorHelper, ExternalProcessorHelper>();
            serviceCollection.AddSingleton<ExternalOperationProcessor>();
            // Resolves through the concrete registration, so the interface and
            // ExternalOperationProcessor share one singleton instance instead of creating two.
            serviceCollection.AddSingleton<Get.Component.KioskExternalOperations.Models.Loyalty.ILoyaltyExternalOperationsProcessor>(sp => sp.GetRequiredService<ExternalOperationProcessor>());

            serviceCollection.AddSingleton<IExternalDataHelper, ExternalDataHelper>();

            // Построение контейнера
            _serviceProvider = serviceCollection.BuildServiceProvider();
        }

        public static T GetService<T>()
        {
            if (_serviceProvider == null)
            {
                throw new InvalidOperationException("DI container has not been initialized. Call DIContainer.Initialize before using it.");
            }

            // Returns null for an unregistered type, whereas the Type overload below throws.
            return _serviceProvider.GetService<T>();
        }

        public static object GetService(Type serviceType)
        {
            if (_serviceProvider != null)
            {
                return _serviceProvider.GetRequiredService(serviceType);
            }

            throw new InvalidOperationException("DI container has not been initialized.");
        }

        public static void Dispose()
        {
            if (_serviceProvider is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }

    }
}
