/*
 * Plugin entry point: it initializes the dependency container and then starts a kitchen orders
 * tracker, held in a composite disposable that plugin disposal releases.
 */
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace ObriRel.SouschefMarking
{
    [PluginLicenseModuleId(21016318)]
    internal sealed class SouchefMarkingPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _subscriptions;

        public SouchefMarkingPlugin()
        {
            DependencyInjectionContainer.Initialize();

            // Subscriptions added here have their lifetime tied to Dispose.
            _subscriptions = new CompositeDisposable
            {
                new KitchenOrdersTracker(),
            };
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
        }
    }
}
