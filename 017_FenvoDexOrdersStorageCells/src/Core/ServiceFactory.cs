/*
 * Holds a static dependency-injection container for the plugin. Initialize registers every service
 * and tracker as a singleton and builds the provider; until then GetService and ResolveService
 * fail with InvalidOperationException. Dispose disposes the provider, which in turn disposes the
 * disposable singletons it created.
 */
using System;
using Get.Component.KioskExternalOperations.Models.Common;
using FenvoDex.OrdersStorageCells.Core;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Core;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using FenvoDex.OrdersStorageCells.Services;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;

namespace FenvoDex.OrdersStorageCells.Core;

internal class ServiceFactory
{
    private static IServiceProvider _serviceProvider;

    public static void Initialize()
    {
        var services = new ServiceCollection();

        services.AddSingleton<ILog>(_ => new LogService(PluginContext.Log));
        services.AddSingleton<IConfigService, ConfigService>();
        services.AddSingleton<ISqlLiteService, SqlLiteService>();
        services.AddSingleton<ICellsService, CellsService>();
        services.AddSingleton<IExternalDataService, ExternalDataService>();

        services.AddSingleton<ICafeSessionTracker, CafeSessionTracker>();
        services.AddSingleton<IPluginBackgroundServiceInitializer, PluginBackgroundServiceInitializer>();

        services.AddSingleton<ExternalOperationsProvider>();
        // Forwards to the concrete registration so the interface and the class resolve to one
        // instance, and the library and any direct caller share the same client.
        services.AddSingleton<ICommonOperationsProcessor>(sp =>
            sp.GetRequiredService<ExternalOperationsProvider>());
        
        services.AddSingleton<IChequeTracker, ChequeTracker>();

        _serviceProvider = services.BuildServiceProvider();
    }

    /// <summary>
    /// Used as the external operations library's instance factory. GetRequiredService throws for an
    /// unregistered type.
    /// </summary>
    public static object GetService(Type serviceType)
    {
        return _serviceProvider != null
            ? _serviceProvider.GetRequiredService(serviceType)
            : throw new InvalidOperationException("DI container has not been initialized.");
    }

    public static T ResolveService<T>()
    {
        if (_serviceProvider == null)
        {
            throw new InvalidOperationException(
                "DI container has not been initialized. Call DIContainer.Initialize before using it.");
        }

        // GetService returns null for an unregistered type, and the null-coalescing throw turns
        // that into an error naming the type.
        return _serviceProvider.GetService<T>() ??
               throw new InvalidOperationException($"Service {typeof(T).Name} not registered");
    }

    public static void Dispose()
    {
        if (_serviceProvider is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }
}
