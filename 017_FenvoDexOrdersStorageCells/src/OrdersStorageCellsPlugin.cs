/*
 * Starts the plugin when the front constructs it: it sets up the service container, starts the
 * background services resolved from it, and posts a start notice. A config validation failure is
 * only shown and logged, so the plugin keeps running. Any other startup failure is shown, logged
 * and ends the plugin through PluginContext.Shutdown. Dispose hands cleanup to the service
 * container.
 */
using FenvoDex.OrdersStorageCells.Core;
using FenvoDex.OrdersStorageCells.Data.Interfaces.Services;
using FenvoDex.OrdersStorageCells.Exceptions;
using FenvoDex.OrdersStorageCells.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System;

namespace FenvoDex.OrdersStorageCells
{
    [PluginLicenseModuleId(21016318)]
    public class OrdersStorageCellsPlugin : IFrontPlugin
    {
        public OrdersStorageCellsPlugin()
        {
            try
            {
                ServiceFactory.Initialize();
                // The factory must be initialized first, because the background initializer is
                // resolved from it.
                ServiceFactory.ResolveService<IPluginBackgroundServiceInitializer>().Initialize();

                PluginContext.Operations.AddNotificationMessage(string.Format(Resources.PluginStartedWithName, Resources.ShortPluginName), Resources.PluginName);
            }
            catch (ConfigSettingsException e)
            {
                PluginContext.Operations.AddErrorMessage(e.Message, Resources.PluginName);
                PluginContext.Log.Error("Incorrect params in config file.", e);
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.PluginStartFailedWithNameAndReason, Resources.ShortPluginName, e.Message), Resources.PluginName);
                PluginContext.Log.Error("Failed start plugin.", e);

                PluginContext.Shutdown();
            }
        }

        public void Dispose() => ServiceFactory.Dispose();
    }
}
