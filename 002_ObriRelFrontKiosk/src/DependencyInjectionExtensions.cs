/*
 * Registers the JSON-RPC services in the dependency injection container. Each service can then be
 * resolved by its own interface and also as one of the IJsonRpcService registrations.
 */
using ObriRel.Front.Kiosk.Transport.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace ObriRel.Front.Kiosk
{
	public static class DependencyInjectionExtensions
	{
		/// <summary>
		/// The order of these calls only sets the order in which the IJsonRpcService entries are
		/// enumerated.
		/// </summary>
		public static IServiceCollection AddJsonRpcServices(this IServiceCollection services)
		{
			services
				.InitializeRpcService<IDirectoryService, DirectoryRpcService>()
				.InitializeRpcService<IOrderService, OrderRpcService>()
				.InitializeRpcService<ICommonService, CommonRpcService>()
				.InitializeRpcService<IAuthService, AuthRpcService>()
				.InitializeRpcService<ISettingsService, SettingsRpcService>()
				.InitializeRpcService<IGuestService, GuestRpcService>()
				.InitializeRpcService<IMarkingService, MarkingRpcService>();

			return services;
		}

		public static IServiceCollection InitializeRpcService<TInterface, TImplementation>(this IServiceCollection services)
			where TInterface : class, IJsonRpcService
			where TImplementation : class, TInterface
		{
			services.AddSingleton<TInterface, TImplementation>();
			// Resolves through the interface registration instead of registering TImplementation
			// again, so both lookups return the same singleton instance.
			services.AddSingleton<IJsonRpcService>(sp => sp.GetRequiredService<TInterface>());

			return services;
		}
	}
}
