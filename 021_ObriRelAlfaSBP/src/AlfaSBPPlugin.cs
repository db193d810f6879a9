/*
 * Starts the plugin when the front constructs it and tears it down on Dispose. The constructor
 * initializes the dependency injection container, resolves the services initializer and starts it,
 * then shows a startup notification. Any exception during startup is shown as an error message,
 * logged, and shuts the plugin context down. The processors read the static PaymentType, so it
 * must be assigned before their operations run.
 */
using ObriRel.AlfaSBP.Core;
using ObriRel.AlfaSBP.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Extensions;
using System;
using ObriRel.AlfaSBP.Properties;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declaring this type lets the compiler accept init accessors and records on target frameworks
    /// that do not define it.
    /// </summary>
    internal class IsExternalInit { }
}

namespace ObriRel.AlfaSBP
{
    [PluginLicenseModuleId(21016318)]
    public class AlfaSBPPlugin : IFrontPlugin
    {
        /// <summary>
        /// Key under which order external data is looked up by the payment processor.
        /// </summary>
        public const string ExternalDataKey = "AlfaSBPPluginKey";
        public const string PluginName = "AlfaSBPPlugin";
        public static IPaymentType PaymentType { get; set; }

        public AlfaSBPPlugin()
        {
            try
            {
                DependencyInjectionContainer.Initialize();
                var pluginServicesInitializer = DependencyInjectionContainer.GetService<IPluginServicesInitializer>();
                pluginServicesInitializer?.Start();

                PluginContext.Operations.AddNotificationMessage(string.Format(Resources.PluginStarted, PluginName), PluginName,
                    null);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.PluginStartupError, PluginName), PluginName,
                    null);
                PluginContext.Log.Error("Got exception in AlfaSBPPlugin", e);
                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            DependencyInjectionContainer.Dispose();
        }
    }
}
