using System;
using ObriRel.WebArrivals.Core;
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Security;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Compiler hook that lets this .NET Framework 4.8 project declare records; it needs no members.
    /// </summary>
    internal class IsExternalInit { }
}

namespace ObriRel.WebArrivals
{
    [PluginLicenseModuleId(21016318)]
    public class WebArrivalsPlugin : IFrontPlugin
    {
        public const string PluginName = "WebArrivalsPlugin";

        /// <summary>The host restaurant, sent with every status report.</summary>
        public static Guid OrganizationId { get; private set; }
        public static string OrganizationName { get; private set; }
        /// <summary>Credentials the plugin changes orders with.</summary>
        public static ICredentials DefaultCredentials { get; private set; }

        public WebArrivalsPlugin()
        {
            try
            {
                var restaurant = PluginContext.Operations.GetHostRestaurant();
                OrganizationId = restaurant.Id;
                OrganizationName = restaurant.Name;
                DefaultCredentials = PluginContext.Operations.GetDefaultCredentials();

                // The container must be built before any service is resolved; resolving the
                // initializer builds (and so starts) every service.
                DependencyInjectionContainer.Initialize();
                DependencyInjectionContainer.ResolveService<IPluginBackgroundServiceInitializer>().Start();

                PluginContext.Operations.AddNotificationMessage($"{PluginName} is running", PluginName);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Failed to start {PluginName}", e);
                PluginContext.Operations.AddErrorMessage($"Failed to start {PluginName}: {e.Message}", PluginName);
                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            DependencyInjectionContainer.Dispose();
        }
    }
}
