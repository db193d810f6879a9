/*
 * Takes the plugin's services as constructor dependencies, so resolving it creates them. For the
 * shown services, that creation starts their subscriptions, menu button and resend loop. Start
 * then registers the cheque task processor with the front API.
 */
using ObriRel.WebArrivals.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Devices;

namespace ObriRel.WebArrivals.Services
{
    public class PluginBackgroundServiceInitializer : IPluginBackgroundServiceInitializer
    {
        private readonly IChequeTaskProcessor _chequeTaskProcessor;

        public PluginBackgroundServiceInitializer(
            IExternalOperationsProvider externalOperationsProvider,
            IPluginButtons pluginButtons,
            IOrdersExternalNumberHandler ordersExternalNumberHandler,
            IKitchenOrdersHandler kitchenOrdersHandler,
            IFailedRequestsCache failedRequestsCache,
            IFailedRequestsQueue failedRequestsQueue,
            IExternalNumberChangedOrdersCache externalNumberChangedOrdersCache, IKioskOrdersCache kioskOrdersCache,
            IChequeTaskProcessor chequeTaskProcessor)
        {
            // Only the cheque task processor is kept; the other parameters matter only because
            // they get constructed.
            _chequeTaskProcessor = chequeTaskProcessor;
        }

        public void Start()
        {
            PluginContext.Operations.RegisterChequeTaskProcessor(_chequeTaskProcessor);
        }
    }
}
