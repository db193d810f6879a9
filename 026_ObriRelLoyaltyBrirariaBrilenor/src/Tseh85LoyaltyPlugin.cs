/*
 * Starts the loyalty plugin in its constructor. It initializes the dependency container, registers
 * PaymentProcessor as the front's payment system, connects a loyalty-type external-operations
 * client when a service name is configured, and then picks the payment type that other code reads
 * from the static property. Both registrations go into one CompositeDisposable, which Dispose
 * releases after disposing the container.
 */
using System.Linq;
using System.Reactive.Disposables;
using Get.Component.KioskExternalOperations;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Handlers;
using ObriRel.Loyalty.Briraria.Brilenor.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Payments;

namespace ObriRel.Loyalty.Briraria.Brilenor
{
    /// <summary>
    /// The kiosk's loyalty back-end for the "cashdesk" loyalty API: registers its payment system and
    /// serves the kiosk's loyalty operations under the configured service name.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public sealed class Tseh85LoyaltyPlugin : IFrontPlugin
    {
        private readonly CompositeDisposable _subscriptions;
        /// <summary>
        /// Static so that GetLoyaltyPaymentType can read its key. It is assigned inside the
        /// registration call, before that lookup runs.
        /// </summary>
        public static IPaymentProcessor PaymentProcessor;
        public static IPaymentType Tseh85LoyaltyPaymentType { get; private set; }

        public Tseh85LoyaltyPlugin()
        {
            // Runs first because the external-operations factory set below creates its instances
            // through this container.
            DependencyInjectionContainer.Initialize();

            _subscriptions = new CompositeDisposable
            {
                PluginContext.Operations.RegisterPaymentSystem(PaymentProcessor = new PaymentProcessor())
            };

            if (!string.IsNullOrEmpty(Settings.Default.ExternalOperationsServiceName))
            {
                ExternalOperationInstanceFactory.CreateInstance = DependencyInjectionContainer.GetService;
                _subscriptions.Add(new ExternalOperationsClient(Settings.Default.ExternalOperationsServiceName, ExternalServicePluginType.Loyalty));
            }
            else
            {
                PluginContext.Log.Error("Error registering external operations, please configure the configuration file");
                PluginContext.Operations.AddErrorMessage(Resources.ExternalOpsRegistrationError, nameof(Tseh85LoyaltyPlugin));
            }

            // Null when no enabled, visible payment type has this plugin's key.
            Tseh85LoyaltyPaymentType = GetLoyaltyPaymentType();

            PluginContext.Operations.AddNotificationMessage(Resources.PluginStartedNotification, nameof(Tseh85LoyaltyPlugin));
        }

        private static IPaymentType GetLoyaltyPaymentType()
        {
            // Hidden and disabled types are skipped; when several remain, the first one in the
            // front's order is used and logged.
            var activeTypes = PluginContext.Operations.GetActivePaymentTypes(PaymentProcessor.PaymentSystemKey).Where(p => p.IsEnabled && !p.IsHidden).ToList();
            if (activeTypes.Count == 0)
            {
                PluginContext.Operations.AddErrorMessage(string.Format(Resources.NoActivePaymentTypeError, PaymentProcessor.PaymentSystemKey), nameof(Tseh85LoyaltyPlugin));
                // After the error message, the plugin asks the front to shut it down, yet still
                // returns null to the constructor.
                PluginContext.Shutdown($"No active payment type with payment processor key {PaymentProcessor.PaymentSystemKey} found!");
                return null;
            }

            PluginContext.Log.Info($"Using payment type name:{activeTypes.First().Name} id:{activeTypes.First().Id}");
            return activeTypes.First();
        }

        public void Dispose()
        {
            DependencyInjectionContainer.Dispose();
            _subscriptions?.Dispose();
        }
    }
}
