/*
 * Registers the kiosk JSON-RPC services in the dependency container, each as a singleton under its
 * own interface and again under IJsonRpcService, so code resolving either gets one shared
 * instance.
 */
using ObriRel.Front.Kiosk.Transport.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace ObriRel.Front.Kiosk.Extensions
{
    public static class DependencyInjectionExtensions
    {
        public static ServiceCollection AddJsonRpcServices(this ServiceCollection services)
        {
            // The order of these calls is the order in which IJsonRpcService instances come back
            // when all of them are resolved together.
            services.InitializeRpcService<IDirectoryService, DirectoryRpcService>();
            services.InitializeRpcService<IOrderService, OrderRpcService>();
            services.InitializeRpcService<ICommonService, CommonRpcService>();
            services.InitializeRpcService<IAuthService, AuthRpcService>();
            services.InitializeRpcService<ISettingsService,SettingsRpcService >();
            services.InitializeRpcService<IGuestService, GuestRpcService>();
            services.InitializeRpcService<IMarkingService, MarkingRpcService>();
            return services;
        }

        public static IServiceCollection InitializeRpcService<TInterface, TImplementation>(this IServiceCollection services)
            where TInterface : class, IJsonRpcService
            where TImplementation : class, TInterface
        {
            services.AddSingleton<TInterface, TImplementation>();

            // The factory forwards to the interface registration instead of registering
            // TImplementation a second time, so resolving IEnumerable<IJsonRpcService> yields the
            // same singletons that direct injection gets rather than second copies.
            services.AddSingleton<IJsonRpcService>(sp => sp.GetRequiredService<TInterface>());
            return services;
        }
    }
}
