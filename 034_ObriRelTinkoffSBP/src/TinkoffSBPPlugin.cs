/*
 * Entry point the front creates. Its constructor wires everything up and stores each registration
 * so Dispose can release it. The pieces are the payment processor, the JSON config, the kiosk SBP
 * component backed by ExternalOperations, the order-deletion and session-closing hooks, the API
 * client and the payment-system registration.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Get.Component.KioskExternalOperations.Handlers;
using static ObriRel.TinkoffSBP.Core.JsonConfig;
using ObriRel.TinkoffSBP.Handlers;
using ObriRel.TinkoffSBP.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace ObriRel.TinkoffSBP
{
    using KioskExternalOperations = Get.Component.KioskExternalOperations;

    [PluginLicenseModuleIdAttribute(21016318)]
    public class TinkoffSBPPlugin : IFrontPlugin
    {
        /// <summary>
        /// Key under which every class keeps an order's SBP data. Changing it orphans data already
        /// stored on open orders.
        /// </summary>
        public const string ExternalDataOrder = "TINKOFF_SBP";

        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        /// <summary>
        /// Static, so handlers reach the single processor and client without holding the plugin.
        /// </summary>
        internal static TinkoffPaymentProcessor TinkoffPaymentProcessor { get; set; }
        internal static ApiClient TinkoffApiClient { get; set; }

        public TinkoffSBPPlugin()
        {
            TinkoffPaymentProcessor = new TinkoffPaymentProcessor();

            _subscriptions.Add(new Core.JsonConfig());

            // конфиг плагина
            var pluginSettings = PluginConfigService.Get();

            _subscriptions.Add(BrirariaRecipient.RegisterBrirariaSbpComponent(
                pluginSettings.ExternalOperationsServiceName,
                new KioskExternalOperations.Models.Sbp.SbpExternalOperations(new ExternalOperations())));

            _subscriptions.Add(PluginContext.Notifications.BeforeDeleteOrder.Subscribe(OrderHandler.OrderDeleted));
            // Closing the cafe session empties RefundedOrders, so the repeat-refund guard lasts
            // one session.
            _subscriptions.Add(PluginContext.Notifications.CafeSessionClosing.Subscribe(tuple =>
            {
                PaymentHandler.RefundedOrders.Clear();
            }));

            TinkoffApiClient = new ApiClient();

            try
            {
                // Регистрация типа оплаты 
                _subscriptions.Add(PluginContext.Operations.RegisterPaymentSystem(TinkoffPaymentProcessor));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"{ex}");
                // If the payment system cannot register, the plugin shuts itself down rather than
                // run without it.
                PluginContext.Shutdown();
            }
        }

        public void Dispose()
        {
            // Disposes in registration order and skips null entries.
            _subscriptions.ForEach(s => s?.Dispose());
        }
    }
}
