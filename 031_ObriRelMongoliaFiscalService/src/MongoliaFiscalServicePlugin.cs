/*
 * Starts the fiscal plugin. It builds the dependency container, resolves the services and blocks
 * until the VAT reason code service has loaded its data. Only then does it register the cheque
 * task processor with the front API, keeping that registration in a disposable group that Dispose
 * releases. Any failure during startup is logged and shown to the operator as an error message,
 * and the plugin then shuts itself down.
 */
using ObriRel.MongoliaFiscalService.Core;
using ObriRel.MongoliaFiscalService.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Devices;
using System;
using System.Reactive.Disposables;

namespace ObriRel.MongoliaFiscalService
{
    [PluginLicenseModuleId(21016318)]
    public class MongoliaFiscalServicePlugin : IFrontPlugin
    {
        public const string PluginName = "MongoliaFiscalService";
        private readonly CompositeDisposable _subscriptions;

        public MongoliaFiscalServicePlugin()
        {
            try
            {
                // Must run before any ResolveService call below.
                DependencyInjectionContainer.Initialize();

                var chequeTaskProcessor = DependencyInjectionContainer.ResolveService<IChequeTaskProcessor>();
                var suppInfoService = DependencyInjectionContainer.ResolveService<IVatReasonCodeService>();
                var orderHandeler = DependencyInjectionContainer.ResolveService<IOrderHandler>();

                // Runs synchronously here; an exception from it skips the registration and lands
                // in the catch.
                suppInfoService.GetAsync().GetAwaiter().GetResult();
                _subscriptions = new CompositeDisposable
                {
                    PluginContext.Operations.RegisterChequeTaskProcessor(chequeTaskProcessor),
                };

                PluginContext.Operations.AddNotificationMessage(
                    "MongoliaFiscalService plugin is running",
                    PluginName);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
                PluginContext.Operations.AddErrorMessage(
                    "Failed to launch plugin MongoliaFiscalService, please contact technical support.",
                    PluginName);

                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            // The null check matters because a failed constructor leaves _subscriptions
            // unassigned.
            _subscriptions?.Dispose();
        }
    }
}
