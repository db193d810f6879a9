/*
 * Acts as a static service locator for the plugin. Initialize registers every service in one
 * collection, builds the provider and starts each registered IHostedService on the thread pool.
 * Other code then pulls instances through ResolveService or GetService, and both throw until
 * Initialize has run. Dispose releases the provider and the disposable services it created.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ObriRel.Front.Kiosk.Extensions;
using ObriRel.Front.Kiosk.Handlers;
using ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.Interfaces;
using Get.Common.Cache;
using ObriRel.Front.Kiosk.Services;
using ObriRel.Front.Kiosk.Services.Server;
using ObriRel.Front.Kiosk.Services.Server.Rest;
using ObriRel.Front.Kiosk.Transport;
using ObriRel.Front.Kiosk.Transport.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk;

public class DependencyInjectionContainer
{
    /// <summary>
    /// Stays null until Initialize runs; both accessors check it before use.
    /// </summary>
    private static IServiceProvider _serviceProvider;
    /// <summary>
    /// Its token is handed to every hosted service when it starts.
    /// </summary>
    private static CancellationTokenSource _cts;
    
    public static void Initialize()
    {
        _cts = new CancellationTokenSource();
        var services = new ServiceCollection();

        AddServices(services);

        // Built only after every registration has been added, since a built provider does not see
        // services added to the collection later.
        _serviceProvider = services.BuildServiceProvider();
        StartHostedServices(_serviceProvider, _cts.Token);
    }

    private static void StartHostedServices(IServiceProvider serviceProvider, CancellationToken token)
    {
        var hostedServices = serviceProvider.GetServices<IHostedService>();

        foreach (var service in hostedServices)
        {
            // Each StartAsync runs on the thread pool and its task is discarded. Initialize
            // therefore returns without waiting, and the hosted services start concurrently.
            _ = Task.Run(() => service.StartAsync(token));
        }
    }

    /// <summary>
    /// Fails loudly in both cases. It throws InvalidOperationException before Initialize, and again
    /// if T is not registered, with a message naming the type.
    /// </summary>
    public static T ResolveService<T>()
    {
        if (_serviceProvider == null)
        {
            throw new InvalidOperationException(
                "DI container has not been initialized. Call DIContainer.Initialize before using it.");
        }

        var service = _serviceProvider.GetService<T>();
        return service == null ? throw new InvalidOperationException($"Service {typeof(T).Name} not registered") : service;
    }

    public static T GetService<T>()
    {
        if (_serviceProvider == null)
        {
            throw new InvalidOperationException(
                "DI container has not been initialized. Call DIContainer.Initialize before using it.");
        }

        // Unlike ResolveService, an unregistered T yields default(T), which is null for interfaces
        // and classes.
        return _serviceProvider.GetService<T>();
    }

    public static void Dispose()
    {
        // Disposing the built provider also disposes the singletons it created that implement
        // IDisposable.
        if (_serviceProvider is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }

    private static void AddServices(IServiceCollection services)
    {
        //plugin services
        services.AddSingleton<ILog>(_ => new LoggerWrapper(PluginContext.Log));
        services.AddSingleton<IPluginServicesInitializer, PluginServicesInitializer>();

        //server/kiosk services
        services.AddSingleton<IHttpServer, HttpServer>();
        services.AddSingleton<IRestHandler, RestHandler>();
        services.AddSingleton<IWsHandler, WsHandler>();
        services.AddSingleton<IMediaHandler, MediaHandler>();
        services.AddSingleton<IOrderHandler, OrderHandler>();
        services.AddSingleton<Interfaces.IOrderService, OrderService>();
        services.AddSingleton<IConfigHandler, ConfigHandler>();
        services.AddSingleton<IKiosksHandler, KiosksHandler>();
        services.AddSingleton<IStaticFileHandler, StaticFileHandler>();
        services.AddSingleton<IStaticFileHandler, StaticFileHandler>();
        services.AddSingleton<ISystemHandler, SystemHandler>();
        services.AddSingleton<ISystemService, SystemService>();
        services.AddSingleton<IPluginButtonsHelper, PluginButtonsHelper>();
        services.AddSingleton<IConnectedClientsCache, ConnectedClientsCache>();
        services.AddSingleton<IWebSocketConnectedClientsCache, WebSocketConnectedClientsCache>();
        services.AddSingleton<IWebSocketConnectionManager, WebSocketConnectionsManager>();
        services.AddSingleton<IPaymentErrorOrderCache, PaymentErrorOrderCache>();
        services.AddSingleton<IOrdersWithPaymentErrors, OrdersWithPaymentErrorsService>();
        services.AddSingleton<IMarkingValidationService, MarkingValidationService>();
        services.AddSingleton<IBarcodeValidationService, BarcodeValidationService>();
        services.AddSingleton<IFileManagementService, FileManagementService>();
        services.AddSingleton<IBackupMenuButtonService, BackupMenuButtonService>();
        services.AddSingleton<IPluginButtons, PluginButtonsHandler>();
        services.AddSingleton<IMarkedProductsCache, MarkedProductsCache>();

        // The factory supplies a six-hour TimeSpan together with the resolved file management
        // service to the constructor.
        services.AddSingleton<IBackupMenuService, BackupMenuService>(provider =>
        {
            var fileManagementService = provider.GetRequiredService<IFileManagementService>();

            return new BackupMenuService(TimeSpan.FromHours(6), fileManagementService);
        });
        // The cast reuses the single IBackupMenuService instance as the hosted service, so the
        // started service and the injected one are the same object. It throws InvalidCastException
        // if the interface is ever mapped to another type.
        services.AddSingleton<IHostedService>(provider => (BackupMenuService)provider.GetRequiredService<IBackupMenuService>());
        services.AddSingleton<IMediaContentRepositoryService, MediaContentRepositoryService>();
        // Same pattern: the media repository singleton is also the instance StartHostedServices
        // starts.
        services.AddSingleton<IHostedService>(provider =>
            (MediaContentRepositoryService)provider.GetRequiredService<IMediaContentRepositoryService>());
        services.AddSingleton<IJsonSettingsService>(sp =>
        {
            // The path is built when the service is first resolved: the plugin configs directory
            // plus PluginSettings.json.
            string pathToSettingsFile = Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "PluginSettings.json");
            var logger = sp.GetRequiredService<ILog>();
            return new JsonSettingsService(logger, pathToSettingsFile);
        });
        
        services.AddJsonRpcServices();
    }
}
