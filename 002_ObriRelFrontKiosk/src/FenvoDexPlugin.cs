/*
 * Starts the kiosk plugin inside the iiko Front host and shuts it down again. The constructor
 * resolves services from the dependency container and copies settings into static members. After
 * the settings and assembly GUID checks pass, it loads config and menu data, registers the payment
 * processor, the external-operations service, the observers and an optional cheque processor, and
 * then starts the HTTP server. Everything that must be released is pushed onto one stack, which
 * Dispose empties in reverse order after unhooking the global exception handlers. Any exception
 * during start-up shuts the plugin down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Get.KioskData.DTOs;
using Get.KioskData.Enums;
using Get.KioskData.Menu;
using ObriRel.Front.Kiosk.Exceptions;
using ObriRel.Front.Kiosk.DTO;
using ObriRel.Front.Kiosk.Handlers;
using ObriRel.Front.Kiosk.Helpers;
using ObriRel.Front.Kiosk.Interfaces;
using ObriRel.Front.Kiosk.iiko;
using Get.Common.Cache;
using ObriRel.Front.Kiosk.Services;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using ObriRel.Front.Kiosk.Services.ExternalDataOperationService;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using ObriRel.Front.Kiosk.Properties;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Payments;
using ObriRel.Front.Kiosk.Transport;
using ObriRel.Front.Kiosk.Transport.Services;
using ObriRel.Front.Kiosk.Transport.Services.Interfaces;
using Sentry;

namespace ObriRel.Front.Kiosk
{
    /// <summary>
    /// iiko plugin
    /// </summary>
    [PluginLicenseModuleId(PluginLicenses.FenvoDex)]
    public sealed class FenvoDexPlugin : IFrontPlugin
    {
        /// <summary>
        /// Reads the ModuleId from the PluginLicenseModuleId attribute on this class on every
        /// access, so it is null if the attribute is missing.
        /// </summary>
        public static int? CurrentLicenseModuleId => PluginLicenses.GetCurrentLicenseModuleId();
        #region Variables

        /// <summary>
        /// These static caches are created on the type's first use, before the constructor runs.
        /// Each is backed by its own JSON file in the host's plugin data storage directory.
        /// </summary>
        public static SerializableCache<Guid, KioskOrderCache> KioskOrderCache =
            new SerializableCache<Guid, KioskOrderCache>(
                $"{PluginContext.Integration.GetDataStorageDirectoryPath()}\\kioskOrderCache.json");

        public static SerializableCache<Guid, KioskOrderPaymentsData> KioskOrderPaymentsCache =
            new SerializableCache<Guid, KioskOrderPaymentsData>(
                $"{PluginContext.Integration.GetDataStorageDirectoryPath()}\\kioskOrderPaymentsCache.json");

        public static SerializableCache<Guid, DateTime> AutoDeleteStuckOrdersCache =
            new SerializableCache<Guid, DateTime>(
                $"{PluginContext.Integration.GetDataStorageDirectoryPath()}\\autoDeleteStuckOrdersCache.json");

        private readonly ILog _logger;
        /// <summary>
        /// Set by the constructor from the registered payment processor; its Id goes into the
        /// external-plugin initialize request, so it must be filled before that call.
        /// </summary>
        public static IPaymentType DefaultPayment;

        public static IProduct _selfServiceProduct;

        public static Dictionary<string, UserSessionDataInfo> UserSessionsDataInfos =
            new Dictionary<string, UserSessionDataInfo>();

        /// <summary>
        /// Клиент Sentry для отправки ошибок
        /// </summary>
        public static SentryClient SentryClient;

        /// <summary>
        /// Общие настройки
        /// </summary>
        public static SKGeneralSettings GeneralSettings;

        public static Guid AssemblyId;

        /// <summary>
        /// Read once, when the type is initialized, from the host terminal group; later changes to
        /// the group's price category are not seen here.
        /// </summary>
        public static readonly IPriceCategory PriceCategory = PluginContext.Operations.GetHostTerminalsGroup().PriceCategory;

        /// <summary>
        /// Becomes true only when the assembly's .config file contains name="getit" (compared in
        /// lower case); it stays false if the file can't be read.
        /// </summary>
        public static bool IsDisableCheckLicense = false;

        /// <summary>
        /// Payment System работающая с плагином
        /// </summary>
        private readonly KioskPaymentProcessor _paymentProcessor;

        public static string DefaultUserPhone { get; private set; }

        public static IProduct DefaultDeliveryProduct { get; private set; }

        public static ExternalOperationsKioskService ExternalOperationsKioskService { get; private set; }

        public static ExternalDataMarkingOperationsService ExternalDataMarkingOperationsService;

        public static CloseOrderMode CloseOrderMode { get; private set; }

        public static LocatorAddingType LocatorAddingType { get; private set; }

        public static LoyaltyProviderType LoyaltyProvider { get; set; } = LoyaltyProviderType.None;

        public static IJsonSettingsService GlobalSettings { get; private set; }

        public static IWebSocketConnectionManager WebSocketConnectionManager { get; private set; }

        /// <summary>
        /// Sent together with this assembly's own version in the initialize request to the external
        /// operations plugin.
        /// </summary>
        private readonly System.Version _minimalSupportedExternalOperationKioskPluginVersion = new System.Version(0, 31, 0, 0);

        #endregion
        private readonly ObriRel.Front.Kiosk.Transport.Services.WebSocketConnectionsManager _connectionsManager;
        private readonly MenuChangeNotifier _menuObserver;
        private readonly OrdersObserver _ordersObserver;

        /// <summary>
        /// Holds every disposable registered during start-up; because it is a stack, Dispose
        /// releases the items in reverse order of registration.
        /// </summary>
        private readonly Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        #region MainMethods

        /// <summary>
        /// Плагин
        /// </summary>
        public FenvoDexPlugin()
        {
            const string assemblyName = "LanviLor Menu";
            try
            {
                // The container must be initialized before any ResolveService call below.
                DependencyInjectionContainer.Initialize();

                GlobalSettings = DependencyInjectionContainer.ResolveService<IJsonSettingsService>();
                WebSocketConnectionManager = DependencyInjectionContainer.ResolveService<IWebSocketConnectionManager>();
                
                // The handler only shows a warning; values copied out of the settings during
                // construction are not re-read.
                GlobalSettings.Changed += OnSettingsChanged;                
                ExternalDataMarkingOperationsService = new ExternalDataMarkingOperationsService();

                DefaultUserPhone = GlobalSettings.Get(s => s.DefaultUserPhoneForCreateDelivery);

                _subscriptions.Push(ExternalDataMarkingOperationsService);
                _logger = DependencyInjectionContainer.ResolveService<ILog>();
                _logger.Info($"Assembly name: {assemblyName} Licence module id: {CurrentLicenseModuleId} Loyalty provider: {GlobalSettings.Get(s => s.LoyaltyProvider)}");
                _logger.Info(
                    $"Restaurant: department id: {PluginContext.Operations.GetHostRestaurant().DepartmentId} name: {PluginContext.Operations.GetHostRestaurant().Name}");
                _logger.Info($"Group id: {PluginContext.Operations.GetHostTerminalsGroup().Id} name: {PluginContext.Operations.GetHostTerminalsGroup().Name}");
                _logger.Info($"Terminal id: {PluginContext.Operations.GetHostTerminal().Id} name: {PluginContext.Operations.GetHostTerminal().Name}");


                // CloseOrderMode and LocatorAddingType are parsed from the setting strings once,
                // here.
                CloseOrderMode = EnumHelper.GetEnumFromString<CloseOrderMode>(GlobalSettings.Get(s => s.CloseOrderMode));
                _logger.Info($"Current CloseOrderMode is {Enum.GetName(typeof(CloseOrderMode), CloseOrderMode)}");

                LocatorAddingType = EnumHelper.GetEnumFromString<LocatorAddingType>(GlobalSettings.Get(s => s.LocatorAddingType));
                _logger.Info($"Current LocatorAddingType is {Enum.GetName(typeof(LocatorAddingType), LocatorAddingType)}");

                try
                {
                    // Builds the config path as the assembly's directory plus its file name plus
                    // ".config". For example, C:\Plugins\Kiosk.dll gives
                    // C:\Plugins\Kiosk.dll.config. A read failure is caught below and only logged.
                    IsDisableCheckLicense = System.IO.File.ReadAllText(System.Reflection.Assembly.GetExecutingAssembly().Location
                        .Replace(System.Reflection.Assembly.GetExecutingAssembly().Location.Split('\\').Last(), "") + System.Reflection.Assembly
                        .GetExecutingAssembly().Location.Split('\\').Last() + ".config").ToLower().Contains("name=\"getit\"");
                    if (IsDisableCheckLicense)
                    {
                        PluginContext.Log.Warn("It is GetIt client");
                    }
                }
                catch (Exception e)
                {
                    PluginContext.Log.Warn($"{e}");
                }

                // Both handlers are removed again at the start of Dispose.
                AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
                TaskScheduler.UnobservedTaskException += UnhandledTaskExceptionHandler;
                var settingsCheckResult = SettingsLoader.CheckSettings();
                // Blocks the constructing thread for ten seconds, whatever the settings check
                // returned.
                Task.Delay(TimeSpan.FromSeconds(10)).Wait();
                if (settingsCheckResult)
                {
                    // If the GUID can't be parsed, the host shows an error and none of the
                    // services below start, but the plugin stays loaded. If the GuidAttribute is
                    // absent, the resulting exception reaches the outer catch and shuts the plugin
                    // down.
                    if (!Guid.TryParse(System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttribute<GuidAttribute>().Value,
                        out AssemblyId))
                        PluginContext.Operations.AddErrorMessage("Failed loading - please, contact support", "FenvoDex");
                    else
                    {
                        //Services

                        var pluginIntializer = DependencyInjectionContainer.ResolveService<IPluginServicesInitializer>();
                        pluginIntializer.Start();

                        PersonalSessionService.ValidateKioskUserRequiredPermissions();
                        PersonalSessionService.OpenPersonalSessionIfCafeSessionsOpen();
                        // Seeds the notifier's static baseline of stop-list remaining amounts
                        // before the notifier itself is created further down.
                        MenuChangeNotifier.OldRemainingAmounts = PluginContext.Operations.GetStopListProductsRemainingAmounts();

                        // логирование
                        PluginContext.Log.Info($"Loading plugin with ID {AssemblyId}");

                        // Order matters: general settings first, then config storage, then the
                        // menu. BadLanguages is checked only after the menu has been filled.
                        GeneralSettingsLoader.LoadSettings();

                        ConfigStorage.FillStorage();

                        MenuLoader.FillMenu();

                        if (ConfigStorage.BadLanguages.Any())
                        {
                            PluginContext.Log.Warn($"Incorrect languages model not empty, means he contains in lanvilor menu, but don't exist in Languages.json config file ({string.Join(", ", ConfigStorage.BadLanguages)})");
                        }

                        // The processor receives both caches by reference. Its registration handle
                        // is stacked for disposal, and the default payment type is looked up
                        // through it, so the lookup must follow the registration.
                        _paymentProcessor = new KioskPaymentProcessor(ref KioskOrderCache, ref KioskOrderPaymentsCache);
                        _subscriptions.Push(ValidateHelper.TryRegisterPaymentProcessor(_paymentProcessor));
                        DefaultPayment = ValidateHelper.TryGetDefaultPaymentType(_paymentProcessor);

                        ExternalOperationsKioskService = new ExternalOperationsKioskService(GlobalSettings.Get(s => s.LoyaltyProvider));
                        _subscriptions.Push(ExternalOperationsKioskService);

                        // The external plugin is initialized only when the loyalty provider
                        // supports that operation. The request carries the minimal supported
                        // version, this assembly's version, the order origin name and
                        // DefaultPayment.Id.
                        if (LoyaltyProviderFromConfigHasInitializeExternalPluginOperation())
                        {
                            ExternalOperationsKioskService.InitializeExternalPlugin(LoyaltyProvider.ToString(),
                                new InitializeExternalPluginRequest(_minimalSupportedExternalOperationKioskPluginVersion,
                                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version,
                                    GeneralSettings.OrderOriginName, DefaultPayment.Id));
                        }

                        // Makes localized resource strings, such as the settings-changed warning
                        // and the refund-code label, follow the terminal's culture.
                        Resources.Culture = PluginContext.Operations.GetHostTerminalSettings().Culture;
                        _subscriptions.Push(KioskOrderCache);
                        DefaultDeliveryProduct = ValidateHelper.TryGetDefaultDeliveryProduct();
                        _menuObserver = new MenuChangeNotifier();
                        _ordersObserver = new OrdersObserver();

                        // The marked-product cheque processor is registered only when
                        // UseExternalMarkingPlugin is set. Its registration handle is stacked like
                        // the rest.
                        if (GlobalSettings.Get(s => s.UseExternalMarkingPlugin))
                        {
                            _subscriptions.Push(PluginContext.Operations.RegisterChequeTaskProcessor(new MarkedProductChequeTaskProcessor()));
                        }

                        _subscriptions.Push(_menuObserver);
                        _subscriptions.Push(_ordersObserver);

                        // The HTTP server is initialized last, after all the static state above
                        // has been filled.
                        var httpServer = DependencyInjectionContainer.ResolveService<IHttpServer>();
                        httpServer.Init();
                    }
                }
                else
                {
                    // A failed settings check shuts the plugin down without a message.
                    PluginContext.Shutdown();
                }
            }
            catch (Exception e)
            {
                // Fields assigned after the failing step stay null. The exception text becomes the
                // shutdown message.
                PluginContext.Log.Error($"{e}");
                PluginContext.Shutdown(e.Message);
            }
        }

        /// <summary>
        /// Returns true only if the service offers initializeExternalPlugin and its provider list
        /// for that operation contains the name of LoyaltyProvider, compared case-insensitively.
        /// For example, a list holding "none" matches LoyaltyProvider None.
        /// </summary>
        private bool LoyaltyProviderFromConfigHasInitializeExternalPluginOperation()
        {
            if (ExternalOperationsKioskService.HasInitializeExternalPlugin
                && ExternalOperationsKioskService.TryGetAvailableLoyaltyProvidersByOperation("initializeExternalPlugin", out List<string> providers))
            {
                return providers.Any(p => string.Equals(p, LoyaltyProvider.ToString(), StringComparison.OrdinalIgnoreCase));
            }

            return false;
        }

        /// <summary>
        /// Only shows a localized warning on the terminal; it does not reload any setting.
        /// </summary>
        private void OnSettingsChanged(object sender, AppSettings e)
        {
            PluginContext.Operations.AddWarningMessage(Resources.SettingsChangedMesage, nameof(ObriRel.Front.Kiosk.FenvoDexPlugin));
        }

        /// <summary>
        /// For an AggregateException, Handle uses an always-true predicate, so nothing is logged or
        /// sent. Any other exception is logged, tagged in Data with company and terminal-group
        /// details, sent to Sentry, and logged again with the IsTerminating flag.
        /// </summary>
        private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            if (args.ExceptionObject is AggregateException)
            {
                var aggregateException = args.ExceptionObject as AggregateException;
                aggregateException.Handle(AggregateExceptionHandler);
            }
            else
            {
                var exception = (Exception) args.ExceptionObject;

                PluginContext.Log.Error("Unobserver exception in task scheduler", exception);
                exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
                exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
                exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
                exception.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
                SentryClient.CaptureEvent(new SentryEvent(exception));
                PluginContext.Log.Error("Handler caught: ", exception);
                PluginContext.Log.Error($"Runtime terminating: {args.IsTerminating}");
            }
        }

        /// <summary>
        /// If any inner exception is a PluginRebootException, the method returns without calling
        /// SetObserved, so that exception stays unobserved. Otherwise every inner exception counts
        /// as handled and the exception is marked observed.
        /// </summary>
        private static void UnhandledTaskExceptionHandler(object sender, UnobservedTaskExceptionEventArgs args)
        {
            if (args.Exception != null)
            {
                var aggregateException = args.Exception;
                var isContainsPluginRebootException = aggregateException.InnerExceptions.Any(a => a is PluginRebootException);

                if (isContainsPluginRebootException) return;

                aggregateException.Handle(AggregateExceptionHandler);
                args.SetObserved();
            }
            else
            {
                var exception = args.Exception;

                PluginContext.Log.Error("Unobserver exception in task scheduler", exception);
                exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
                exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
                exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
                exception.Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
                SentryClient.CaptureEvent(new SentryEvent(exception));
                PluginContext.Log.Error("Task Handler caught: ", exception);
                args.SetObserved();
                PluginContext.Log.Error($"Observed: {args.Observed}");
            }
        }

        /// <summary>
        /// Returning true marks each inner exception as handled, so AggregateException.Handle never
        /// rethrows.
        /// </summary>
        private static bool AggregateExceptionHandler(Exception arg)
        {
            return true;
        }

        /// <summary>
        /// Завершение работы плагина
        /// </summary>
        /// <remarks>
        /// В момент вызова данного метода, завершение работы плагина уже определено. Используются не все
        /// возможности RMS API в этот момент, предлагаем ознакомиться с  прилагаемым примерами плагинов.
        /// </remarks>
        public void Dispose()
        {
            AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
            TaskScheduler.UnobservedTaskException -= UnhandledTaskExceptionHandler;
            MenuLoader.DisposeStaticResources();
            DependencyInjectionContainer.Dispose();
            // The loop runs in LIFO order: orders observer, menu observer, cheque processor,
            // KioskOrderCache, external-operations service, payment registration, and the marking
            // service last. A RemotingException is swallowed per item so the loop goes on; any
            // other exception leaves the loop.
            foreach (var subscription in _subscriptions)
            {
                try
                {
                    subscription?.Dispose();
                }
                catch (System.Runtime.Remoting.RemotingException)
                {

                }
            }
            PluginContext.Log.Info("FenvoDex Plugin stopped");
        }

        #endregion
    }
}
