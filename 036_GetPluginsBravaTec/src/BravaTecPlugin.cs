/*
 * Hosts a front-office plugin that, when constructed, reads its settings, opens a local database
 * cache, adds buttons, registers four payment processors, subscribes handler classes to host
 * notifications and starts an embedded web server and an employee-check timer. The handle returned
 * by each registration is collected into one list, and Dispose releases them in the order they
 * were added. Static fields hold state shared with the handler classes: the sale and return
 * identifiers, the main-terminal flag, the database cache and the processor instances. The order
 * of startup steps matters, because the identifiers and the main-terminal flag are set before any
 * handler is subscribed.
 */
using Get.Common.Cache;
using Get.Plugins.BravaTec.Helpers;
using Get.Plugins.BravaTec.SapLogic;
using Get.Plugins.BravaTec.WaiterApi;
using Microsoft.Owin.Hosting;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Get.Plugins.BravaTec.PaymentProcessors;

namespace Get.Plugins.BravaTec
{
    [PluginLicenseModuleId( 21016318 )]
    public class BravaTecPlugin : IFrontPlugin, IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds the handles from host registrations and from the web server, so that Dispose can
        /// release them together.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();
        /// <summary>
        /// This is also added to _subscriptions once startup succeeds, and it stays null if
        /// WebApp.Start throws.
        /// </summary>
        private IDisposable _waiterWebServer;

        /// <summary>
        /// This is evaluated once by the type initializer, so the host restaurant's currency symbol
        /// is read a single time per process.
        /// </summary>
        public static readonly string CurrencyCode = PluginContext.Operations.GetHostRestaurant().Currency.FormatInfo.CurrencySymbol;

        public const string PluginName = "Marks & Spencer";

        public const string ExternalDataCapillary = "Capillary";
        public const string ExternalDataCapillarySendedTransaction = "Capillary_Sended_Transaction";
        public const string ExternalDataCapillarySendedDeleteTransaction = "Capillary_Sended_Delete_Transaction";

        public const string ExternalDataBlueWalletWallets = "BlueWallet_Wallets";
        public const string ExternalDataBlueWalletTransactionRequest = "BlueWallet_Transaction_Request";
        public const string ExternalDataBlueWalletTransactionResponse = "BlueWallet_Transaction_Response";
        public const string ExternalDataGiftCardTransactionRequest = "GiftCard_Transaction_Request";
        public const string ExternalDataGiftCardTransactionResponse = "GiftCard_Transaction_Response";
        public const string ExternalDataHPAL = "HpalExternalData";
        public const string ExternalDataManualCard = "ManualCard";
        public const string ExternalDataGiftCertificate = "GiftCertificate";

        public const string ExternalDataEReciept = "EReciept";
        public const string ExternalDataEmployee = "Employee";
        public const string ExternalDataEBill = "eBill";

        /// <summary>
        /// This is read once at type initialization and used as a number of seconds, as in the
        /// startup notification at the end of Start.
        /// </summary>
        public static readonly int PopUpTimeout = Properties.Settings.Default.PopUpClosingTimeout;
        /// <summary>
        /// Start overwrites this from the terminal settings. Because it is static, other classes
        /// see the same value, and it decides whether order-insert events are routed to
        /// EMenuOrderHandler.
        /// </summary>
        public static bool IsMainCashDesk = false;

        /// <summary>
        /// This stays null until Start creates it.
        /// </summary>
        public static DataBase DatabaseCache;

        /// <summary>
        /// These single static instances are the same objects registered with the host in Start, so
        /// other classes can reach the registered processors through them.
        /// </summary>
        public static BlueWalletPaymentProcessor BlueWalletPaymentProcessor = new BlueWalletPaymentProcessor();
        public static GiftCardPaymentProcessor GiftCardPaymentProcessor = new GiftCardPaymentProcessor();
        public static ManualCardPaymentProcessor ManualCardPaymentProcessor = new ManualCardPaymentProcessor();
        public static GiftCertificatePaymentProcessor GiftCertificatePaymentProcessor = new GiftCertificatePaymentProcessor();

        /// <summary>
        /// ValidateSaleAndReturnConfig sets both to one-character strings.
        /// </summary>
        public static string SaleId;
        public static string ReturnId;

        #endregion

        #region Constructor

        public BravaTecPlugin()
        {
            // These are hooked before Start, so exceptions that escape threads or tasks created
            // during startup are also logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

            Start();
        }

        #endregion

        #region Private methods

        private void Start()
        {
            // This must come first, because SaleId and ReturnId have to be set before any handler
            // is subscribed.
            ValidateSaleAndReturnConfig();

            IsMainCashDesk = PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal;
            PluginContext.Log.Info( $"------ IS MAIN CASH DESK = {IsMainCashDesk} ------" );

            // The file name is joined to the host's data storage directory with a forward slash.
            DatabaseCache = new DataBase( PluginContext.Integration.GetDataStorageDirectoryPath() + "/MsDb.db" );

            // Both calls only write to the log and keep no state.
            FillDiscountsTypes();
            FillPaymentsTypesInLog();

            Tips.AddTipsButtonToPaymentScreen();
            _subscriptions.Add( PluginContext.Notifications.PaymentScreenUpdated.Subscribe( ( Tips.PaymentScreenUpdated ) ) );

            // The third argument is vector path geometry used as the button icon.
            _subscriptions.Add( PluginContext.Operations.AddButtonToOrderEditScreen(
                PluginName,
                BravaTecHandler.InOrderButtonPressed,
                "M 1 1 V 26 H 8 V 16 C 9.3333 18.6667 10.6667 21.3333 12 24 H 15 H 16 C 17.3333 21.3333 18.6667 18.6667 20 16 V 26 H 27 V 1 H 20 C 18 6.6667 16 12.3333 14 18 C 11.6667 12.3333 9.3333 6.6667 7 1 H 1" ) );

            // The handler runs as a thread pool task, so the menu click returns at once. Null is
            // passed as its argument.
            _subscriptions.Add( PluginContext.Operations.AddButtonToPluginsMenu( "Get employees. M&S",
                _ => Task.Run( () => BravaTecHandler.GetEmployeesFromExtrenalDb( null ) ) ) );

            _subscriptions.Add( PluginContext.Notifications.BeforeDoCheque.Subscribe( BravaTecHandler.BeforeDoCheque ) );

            // Each processor is registered with false as the second argument, and its handle is
            // kept for disposal.
            _subscriptions.Add( PluginContext.Operations.RegisterPaymentSystem( BlueWalletPaymentProcessor, false ) );
            _subscriptions.Add( PluginContext.Operations.RegisterPaymentSystem( GiftCardPaymentProcessor, false ) );
            _subscriptions.Add( PluginContext.Operations.RegisterPaymentSystem( ManualCardPaymentProcessor, false ) );
            _subscriptions.Add( PluginContext.Operations.RegisterPaymentSystem( GiftCertificatePaymentProcessor, false ) );

            // Closed and deleted orders are each handled by two independent subscriptions, one to
            // BravaTecHandler and one to SapOrderHandler. The shown code does not fix an order
            // between them.
            _subscriptions.Add( PluginContext.Notifications.OrderChanged
                .Where( e => e.Entity.Status == OrderStatus.Closed )
                .Select( x => x.Entity )
                .Subscribe( BravaTecHandler.OrderCLosed ) );

            _subscriptions.Add( PluginContext.Notifications.OrderChanged
                .Where( e => e.Entity.Status == OrderStatus.Deleted )
                .Select( x => x.Entity )
                .Subscribe( BravaTecHandler.OrderDeleted ) );

            _subscriptions.Add( PluginContext.Notifications.OrderChanged
                .Where( e => e.Entity.Status == OrderStatus.Closed )
                .Select( x => x.Entity )
                .Subscribe( SapOrderHandler.OrderClosed ) );

            _subscriptions.Add( PluginContext.Notifications.OrderChanged
                .Where( e => e.Entity.Status == OrderStatus.Deleted )
                .Select( x => x.Entity )
                .Subscribe( SapOrderHandler.OrderDeleted ) );

            // Only the main terminal subscribes to insert events, so EMenuOrderHandler is not
            // wired on other terminals.
            if (IsMainCashDesk)
            {
                _subscriptions.Add( PluginContext.Notifications.OrderChanged
                    .Where( e => e.EventType == EntityEventType.Insert )
                    .Select( o => o.Entity )
                    .Subscribe( EMenuOrderHandler.OnOrderCreated ) );
            }

            // This is a second PaymentScreenUpdated subscriber, added after the one for Tips. Each
            // receives the event independently.
            _subscriptions.Add( PluginContext.Notifications.PaymentScreenUpdated.Subscribe(BravaTecHandler.PaymentScreenUpdated) );

            // NavigatingToPaymentScreen also gets two subscribers, this one and EReceipt below.
            _subscriptions.Add( PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe( BravaTecHandler.NavigatingToPaymentScreen ) );

            _subscriptions.Add( PluginContext.Notifications.ScreenChanged.Subscribe( BravaTecHandler.ScreenChanged ) );

            // This receives every order change, whatever its status or event type, in addition to
            // the filtered streams above.
            _subscriptions.Add( PluginContext.Notifications.OrderChanged.Select( x => x.Entity ).Subscribe( BravaTecHandler.OrderChanged ) );

            _subscriptions.Add( PluginContext.Notifications.NavigatingToPaymentScreen.Subscribe( EReceipt.OnNavigatingToPaymentScreen ) );

            _subscriptions.Add( PluginContext.Notifications.CurrentUserChanged.Subscribe( BravaTecHandler.CurrentUserChanged ) );

            _subscriptions.Add( PluginContext.Notifications.OrderEditBarcodeScanned.Subscribe( YellowBarcodeBehavior.BarcodeScannedHandler ) );

            try
            {
                var waiterServerUrl = $"http://*:{Properties.Settings.Default.WaiterWebServerPort}/";
                // The OWIN host uses WebServer as its startup class. Disposing the returned handle
                // stops listening.
                _waiterWebServer = WebApp.Start<WebServer>( waiterServerUrl );

                _subscriptions.Add( _waiterWebServer );
                PluginContext.Log.Info( $"Port listener started successfully on {waiterServerUrl}" );
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error( $"Error while initialize waiter web server:\n{ex}" );
                // The message shows the inner exception's text when there is one, otherwise the
                // outer one. Startup goes on without the web server.
                PluginContext.Operations.AddErrorMessage( "Error while initialize waiter web server.\n" +
                                                          ( ex.InnerException != null ? ex.InnerException.Message : ex.Message ), PluginName );
            }

            // The timer starts whether or not the web server started.
            BravaTecHandler.StartEmployeeCheckTimer();

            PluginContext.Operations.AddNotificationMessage( "Marks & Spencer started!", PluginName, TimeSpan.FromSeconds( PopUpTimeout ) );
        }
        private void ValidateSaleAndReturnConfig()
        {
            var settingsValue = Properties.Settings.Default.SaleOrReturnID;
            // The setting is checked through its string form, so a value whose string is "7" or
            // "123" fails the length test.
            var digitalString = settingsValue.ToString();

            // The value must be exactly two characters, both digits. char.IsDigit accepts any
            // Unicode decimal digit, not only 0-9.
            if ( digitalString.Length != 2 || !char.IsDigit( digitalString[0] ) || !char.IsDigit( digitalString[1] ) )
            {
                PluginContext.Log.Info( "Sale or return ID is not valid. Please check plugin settings. The default value will be used." );
                PluginContext.Operations.AddErrorMessage( "Sale or return ID is not valid. Please check plugin settings. The default value will be used.", PluginName );

                // On invalid input, sale falls back to "1" and return to "2", and the method
                // returns before the parsing below.
                SaleId = "1";
                ReturnId = "2";
                return;
            }

            // The first character is the sale identifier and the second is the return identifier.
            // For example, "34" gives SaleId "3" and ReturnId "4".
            SaleId = digitalString[0].ToString();
            ReturnId = digitalString[1].ToString();
        }

        private void FillPaymentsTypesInLog()
        {
            // The query is lazy and is enumerated once by the loop. Each card payment type is
            // logged with its name and id between separator lines.
            var cardPaymentTypes = PluginContext.Operations
                .GetPaymentTypes()
                .Where( p => p.Kind == PaymentTypeKind.Card );

            PluginContext.Log.Info( "Get available card payment types:" );
            foreach (var cardPaymentType in cardPaymentTypes)
            {
                PluginContext.Log.Info( "=================================================" );
                PluginContext.Log.Info( $"Payment type name {cardPaymentType.Name}, payment type id: {cardPaymentType.Id}" );
                PluginContext.Log.Info( "=================================================" );
            }
        }

        private void FillDiscountsTypes()
        {
            // The Aggregate seed is the heading. Each active, non-deleted flexible-sum discount
            // adds a new line "id : name". If there are no matches, only the heading is logged.
            var str = PluginContext.Operations
                .GetDiscountTypes()
                .Where( x => x.DiscountByFlexibleSum && x.IsActive && !x.Deleted )
                .Aggregate( "=========== Available flexible sum discounts types =========== ",
                    ( current, discountType ) => current + $"\n{discountType.Id} : {discountType.Name}" );

            PluginContext.Log.Info( str );
        }

        private void TaskScheduler_UnobservedTaskException( object sender, UnobservedTaskExceptionEventArgs e )
        {
            // This only logs. SetObserved is not called, so the runtime's configured handling of
            // unobserved exceptions still applies.
            PluginContext.Log.Error( "Unobserver exception in task scheduler", e.Exception );
        }

        private void CurrentDomain_UnhandledException( object sender, UnhandledExceptionEventArgs e )
        {
            // This only logs. Registering the handler does not change how the process responds to
            // the exception.
            PluginContext.Log.Error( "Unhandled exception in app domain", (Exception)e.ExceptionObject );
        }

        public void Dispose()
        {
            // This releases the handles in the order Start added them, including the web server
            // host when it was started.
            foreach (var subscriber in _subscriptions)
            {
                subscriber.Dispose();
            }
        }

        #endregion
    }
}
