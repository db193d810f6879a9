/*
 * Plugin entry point: the constructor hooks global exception logging and runs Start, which adds
 * buttons and notification handlers, authenticates by the configured pin, and resolves the
 * main-register flag, discount and payment types from settings. It then sends and checks orders
 * and, if cafe sessions are open, starts stop list sending and the order update timer. The
 * credentials and payment types it finds are kept in static fields for other handlers to read.
 * Each subscription and timer goes into one list that Dispose walks, and any failure during start
 * is logged, shown to the user and shuts the plugin down.
 */
using SymeVo.Taldero.Models;
using SymeVo.Taldero.Models.Api;
using SymeVo.Taldero.Models.DB;
using SymeVo.Taldero.Models.Handlers;
using SymeVo.Taldero.Models.Observers;
using SymeVo.Taldero.Models.Timers;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SymeVo.Taldero
{
    /// <summary>
    /// The module id number is passed as given to the licensing attribute of the front API.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public class TalderoPlugin : IFrontPlugin, IDisposable
    {
        #region [ Static Fileds ]

        /// <summary>
        /// Is this cash register main
        /// </summary>
        public static bool isMainCashDesk;

        /// <summary>
        /// iikoFront user credentials, which is pluging runs from.
        /// </summary>
        public static ICredentials Credentials;

        /// <summary>
        /// Element, that contains all info about Food-x api.
        /// </summary>
        public static readonly TalderoApiClient ApiClient = new TalderoApiClient();

        /// <summary>
        /// Food-x payment.
        /// </summary>
        public static IPaymentType FxPayment;

        /// <summary>
        /// Food-x loyalty payment.
        /// </summary>
        public static IPaymentType FxLoyaltyPayment;

        /// <summary>
        /// Food-x external bonus payment.
        /// </summary>
        public static IPaymentType FxExternalBonusPayment;

        #endregion [ Static Fileds ]

        #region [ Fileds ]

        /// <summary>
        /// Subscriptions and resources, that are disposed with the plugin.
        /// </summary>
        private readonly List<IDisposable> _disposableList = new List<IDisposable>();

        /// <summary>
        /// Element is responsible for sending stop list and products
        /// </summary>
        private StopListObserver _stopList;

        /// <summary>
        /// Is responsible for observing actions with food-X payments.
        /// </summary>
        private readonly PaymentProcessor _paymentProcessor = new PaymentProcessor();

        /// <summary>
        /// Timer, that requests order updates from the food-x api.
        /// </summary>
        private TalderoTimer _talderoTimer;

        #endregion [ Fileds ]

        #region [ .Ctor ]

        /// <summary>
        /// Plugin constructor.
        /// </summary>
        public TalderoPlugin()
        {
            // Both global handlers only log; they are attached before Start so that faults on
            // other threads or in unobserved tasks during startup are recorded as well.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            // Start catches its own exceptions, so the constructor does not throw on a bad
            // configuration; it shuts the plugin down instead.
            Start();
        }

        #endregion [ .Ctor ]

        #region [ Metods ]

        /// <summary>
        /// Plugin start.
        /// </summary>
        private void Start()
        {
            // Each step below throws on failure, so a failed check skips every later step,
            // including the order work and the success message.
            try
            {
                // Every registration result is kept in the disposable list so that Dispose
                // releases buttons and subscriptions together.
                _disposableList.Add(PluginContext.Operations.AddButtonToOrderEditScreen("Food-x", FxLoyaltyHandler.CheckinButtonPressed));
                _disposableList.Add(PluginContext.Notifications.BeforeOrderBill.Subscribe(FxLoyaltyHandler.BeforeOrderBill));
                _disposableList.Add(PluginContext.Notifications.OrderChanged.Subscribe(new OrderObserver()));
                _disposableList.Add(PluginContext.Notifications.ServiceChequePrinted.Subscribe(FxOrderHandler.CheckStatusAfterServicePrint));
                // On each cafe session opening the stop list observer and order timer are rebuilt
                // through the tuple overload.
                _disposableList.Add(PluginContext.Notifications.CafeSessionOpening.Subscribe(SendStopListAndProducts));
                _disposableList.Add(PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe(FxOrderHandler.CheckBillOrder));
                _disposableList.Add(PluginContext.Operations.AddButtonToPluginsMenu("Food-x Plugin: Получить обновления по заказам", TalderoTimer.ManualCheckUpdates));
                // The order store is disposed with the plugin like the subscriptions.
                _disposableList.Add(new FxDbOrders());

                // CheckPin runs first because it sets the static Credentials that client lookups
                // and creation elsewhere use.
                CheckPin();
                // Must run before CheckPayments so that, on the main register, the payment
                // processor is already registered when its active payment types are queried.
                CheckMainCash();
                CheckDiscount();
                CheckPayments();
                CheckConfig();

                // These order calls run only after all checks above have passed, so credentials,
                // payment types and the discount are already resolved for them.
                FxOrderHandler.SendOldOrders();
                FxDbOrders.RemoveOldOrders();
                FxOrderHandler.CheckCurrentOrders();

                // The token is masked: an empty token logs as <empty>, any other value as three
                // asterisks.
                if (Properties.Settings.Default.FullLog)
                {
                    PluginContext.Log.Info($"Current settings:\n" +
                    $"End Point: {Properties.Settings.Default.Endpoint}\n" +
                    $"Token: {(string.IsNullOrEmpty(Properties.Settings.Default.TalderoApiToken) ? "<empty>" : "***")}" +
                    $"\nTimeout Requests: {Properties.Settings.Default.RequestsTimeoutFromSec}" +
                    $"\nTimeout Send Nomenclature: {Properties.Settings.Default.SendNomenclatureTimeoutFromMin}" +
                    $"\nFlexible Discount Id: {Properties.Settings.Default.FlexibleDiscountId}" +
                    $"\nBonus Payment Id: {Properties.Settings.Default.BonusPaymentId}" +
                    $"\nExternal Payment Id: {Properties.Settings.Default.ExternalPaymentId}" +
                    $"\nExternal Bonus Payment Id: {Properties.Settings.Default.ExternalBonusPaymentId}");
                }

                // At startup the session-opening notification has already passed if sessions are
                // open, so the send is triggered directly here.
                if(PluginContext.Operations.IsAllCafeSessionsOpen())
                // Send stop list and nomenclature to food-x if iiko is running.
                    SendStopListAndProducts();

                PluginContext.Operations.AddNotificationMessage("Food-x плагин успешно запущен!", Sender);
            }
            catch (AuthenticationException e)
            {
                // An authentication failure is reported as a wrong pin, with a message pointing
                // the user to the pin in the plugin's configuration file.
                PluginContext.Log.Error("Incorrect pin code.", e);
                PluginContext.Operations.AddErrorMessage("Не удалось запустить плагин. Проверьте корректность пинкода iikoFront в конфигурационном файле плагина", TalderoPlugin.Sender);
                // Shutdown follows the user message in both catch branches.
                PluginContext.Shutdown();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("Start plugin error.", e);
                PluginContext.Operations.AddErrorMessage("Не удалось запустить Food-x плагин!\n" + e.Message, TalderoPlugin.Sender);
                PluginContext.Shutdown();
            }
        }

        /// <summary>
        /// Checking config file for empty values
        /// </summary>
        private void CheckConfig()
        {
            // The discount id is required only when both endpoint and token are set; if either is
            // empty, this check passes.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.Endpoint)
                && !string.IsNullOrEmpty(Properties.Settings.Default.TalderoApiToken))
            {
                if (Properties.Settings.Default.FlexibleDiscountId == Guid.Empty)
                {
                    throw new Exception("Проверьте корректность конфигурационного плагина");
                }
            }
        }

        /// <summary>
        /// Find food-x payment and loyalty payment
        /// </summary>
        private void CheckPayments()
        {
            try
            {
                // Payment types active for this plugin's processor; they feed FxLoyaltyPayment.
                var paymentTypes = new List<IPaymentType>(PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor));

                // Candidates for the order and external bonus payments must be enabled, visible
                // and allow external processing.
                var externalPaymentTypes = PluginContext.Operations.GetPaymentTypes()
                   .Where(i => i.IsEnabled && !i.IsHidden && i.CanBeExternalProcessed).ToList();

                FxPayment = externalPaymentTypes.FirstOrDefault(i => i.Id == Properties.Settings.Default.ExternalPaymentId);
                FxExternalBonusPayment = externalPaymentTypes.FirstOrDefault(i => i.Id == Properties.Settings.Default.ExternalBonusPaymentId);
                // Takes the first processor payment type whose id differs from the configured
                // BonusPaymentId.
                FxLoyaltyPayment = paymentTypes
                    .FirstOrDefault(i => i.Id != Properties.Settings.Default.BonusPaymentId);

                // The message names the first missing item: with types found and FxPayment set but
                // the loyalty or external bonus type missing, the third message is used.
                if (paymentTypes == null || paymentTypes.Count == 0 || FxPayment == null || FxLoyaltyPayment == null || FxExternalBonusPayment == null)
                    throw new Exception(paymentTypes == null || paymentTypes.Count == 0
                        ? "Не найдены типы оплаты food-x"
                        : FxPayment == null
                        ? "Не найден тип оплаты для оплаты заказов"
                        : "Не найден тип оплаты для списания балов");
            }
            catch (Exception)
            {
                // Any exception here, including the one just built, is replaced by a generic one
                // after the payment lists are logged, so the log is where the candidate ids can be
                // found.
                PrintPayments();
                throw new Exception("Error when try get payment type food-x.");
            }
        }

        /// <summary>
        /// Print all payment types to the log
        /// </summary>
        private void PrintPayments()
        {
            // Builds one log entry listing each enabled, visible payment type for the plugin's
            // processor with its name and id.
            var debugMessage = "Payment types list (plugin):";
            PluginContext.Operations.GetActivePaymentTypes(_paymentProcessor)
                ?.Where(p => p.IsEnabled && !p.IsHidden)?.ToList()
                .ForEach(p => debugMessage += $"\nName: {p.Name} ID: {p.Id}");
            PluginContext.Log.Info(debugMessage);

            // The external list filters only on enabled and externally processable, so hidden
            // types appear here too.
            debugMessage = "Payment types list (external):";
            PluginContext.Operations.GetPaymentTypes()
                ?.Where(p => p.IsEnabled && p.CanBeExternalProcessed)?.ToList()
                .ForEach(p => debugMessage += $"\nName: {p.Name} ID: {p.Id}");
            PluginContext.Log.Info(debugMessage);
        }

        /// <summary>
        /// Find food-x discount type
        /// </summary>
        private void CheckDiscount()
        {
            try
            {
                // Any exception from the lookup is caught below as well and turned into the same
                // generic error.
                if (PluginContext.Operations.TryGetDiscountTypeById(Properties.Settings.Default.FlexibleDiscountId) == null)
                    throw new Exception("Проверьте корректность guid скидки в конфигурационном файле");
            }
            catch (Exception)
            {
                PrintDiscount();
                throw new Exception("Error when try get discount type food-x.");
            }
        }

        /// <summary>
        /// Print all not deleted discounts with flexible sum
        /// </summary>
        private void PrintDiscount()
        {
            // Logs each active, not deleted discount with flexible sum, giving the ids that
            // FlexibleDiscountId may be set to.
            var debugMessage = "Discounts with flexible sum:";
            PluginContext.Operations.GetDiscountTypes()
                ?.Where(d => !d.Deleted && d.IsActive && d.DiscountByFlexibleSum)?.ToList()
                .ForEach(d => debugMessage += $"\nName: {d.Name} ID: {d.Id}");
            PluginContext.Log.Info(debugMessage);
        }

        /// <summary>
        /// Check, is main cash register.
        /// </summary>
        private void CheckMainCash()
        {
            // bool.TryParse accepts only true or false, ignoring case; for example, a value of yes
            // falls back to the terminal's own IsMainTerminal flag, as does a blank value.
            if ((!string.IsNullOrWhiteSpace(Properties.Settings.Default.IsMainCashDesk) &&  bool.TryParse(Properties.Settings.Default.IsMainCashDesk, out var parseBool)))
                isMainCashDesk = parseBool;
            else isMainCashDesk = PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal;

            // Only the main register registers the payment processor; the registration is released
            // through the disposable list.
            if (isMainCashDesk)
                _disposableList.Add(PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor));

            PluginContext.Log.Info($"Is Main Cash Desk: {isMainCashDesk}");
        }

        /// <summary>
        /// Send stop list and nomenclature to food-x.
        /// </summary>
        private void SendStopListAndProducts()
        {
            // The old timer is disposed before a new one replaces it; the stop list observer is a
            // single instance that Initialize hands back, so it is only dropped from the list.
            if (_disposableList.Contains(_talderoTimer))
            {
                // Disposing first stops the old timer before a new one is created below, so two
                // timers do not poll at once.
                _talderoTimer.Dispose();
                _disposableList.Remove(_talderoTimer);
            }

            if (_disposableList.Contains(_stopList))
                _disposableList.Remove(_stopList);

            // Initialize is called on every rebuild, and its result replaces the field.
            _stopList = StopListObserver.Initialize();
            _talderoTimer = new TalderoTimer();

            _disposableList.Add(_stopList);
            _disposableList.Add(_talderoTimer);

            // Sends the stop list right after the rebuild, not only on later changes.
            _stopList.SendStopListWhenPluginStarted();
        }

        /// <summary>
        /// Send stop list and nomenclature to food-x.
        /// </summary>
        private void SendStopListAndProducts((IReceiptPrinter, IViewManager) tuple)
        {
            // Adapter matching the session-opening notification signature; the printer and view
            // manager are ignored.
            SendStopListAndProducts();
        }

        /// <summary>
        /// Check user's Pin.
        /// </summary>
        private void CheckPin()
        {
            // The returned credentials are stored statically and used for client operations
            // outside this class.
            Credentials = PluginContext.Operations.AuthenticateByPin(Properties.Settings.Default.IikoUserPin);
        }

        #endregion [ Metods ]

        #region [ EventHandlers ]

        /// <summary>
        /// Only logs; the exception is not marked as observed.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unobserver exception in task scheduler", e.Exception);
        }

        /// <summary>
        /// The exception object is cast to Exception before logging.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            PluginContext.Log.Error("Unhandled exception in app domain", (Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Disposes each entry, skipping nulls; the list itself is not cleared.
        /// </summary>
        public void Dispose()
        {
            _disposableList?.ForEach(sub => sub?.Dispose());
        }

        #endregion [ EventHandlers ]

        /// <summary>
        /// Sender name shown with the plugin's notification and error messages.
        /// </summary>
        public const string Sender = "Food-x Plugin";
        public const string ExternalDataKey = "Food-x card_number";
        public const string DefaultDeliveryStreet = "----------";
    }
}
