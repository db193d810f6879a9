// Stand-in host (see README, stubs): what lives in a plugin's own AppDomain — the services its
// PluginContext hands out, forwarding to the shared HostState, and the plugin's start and stop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public partial class PluginDomain : MarshalByRefObject, IHostListener, INotificationService, IIntegrationService
    {
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly Subject<IScreen> _screenChanged = new Subject<IScreen>();
        private string _dataDirectory, _configDirectory;

        public static PluginDomain Current { get; private set; }
        public HostState State { get; private set; }
        public string PluginName { get; private set; }
        public int LicenseModuleId { get; private set; }
        public IFrontPlugin Plugin { get; private set; }
        public event Action ShutdownRequested;

        public override object InitializeLifetimeService() => null;

        /// <summary>Sets up PluginContext in this domain; the plugin is constructed by Start.</summary>
        public void Attach(HostState state, string pluginName, string dataDirectory, string configDirectory)
        {
            Current = this;
            State = state;
            PluginName = pluginName;
            _dataDirectory = dataDirectory;
            _configDirectory = configDirectory;
            Directory.CreateDirectory(dataDirectory);
            Directory.CreateDirectory(configDirectory);
            PluginContext.Operations = new OperationService(this);
            PluginContext.Notifications = this;
            PluginContext.Log = new ConsoleLog(pluginName, state.Output);
            PluginContext.Integration = this;
            state.AddListener(this);
        }

        /// <summary>Finds the IFrontPlugin class in the assembly and constructs it, as the program does.</summary>
        public string Start(string assemblyPath)
        {
            var assembly = Assembly.LoadFrom(assemblyPath);
            Type[] types;
            // types that can't load here (WPF under Mono) are skipped: the plugin class is among the others
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var type = types.First(t => typeof(IFrontPlugin).IsAssignableFrom(t) && !t.IsAbstract);
            LicenseModuleId = type.GetCustomAttribute<Attributes.PluginLicenseModuleIdAttribute>()?.ModuleId ?? 0;
            Plugin = (IFrontPlugin)Activator.CreateInstance(type);
            return type.FullName;
        }

        public void Stop()
        {
            State.RemoveListener(this);
            Plugin?.Dispose();
            Plugin = null;
        }

        internal void RequestShutdown()
        {
            State.AddMessage("host", "the plugin asked to be shut down", PluginName);
            ShutdownRequested?.Invoke();
        }

        // IHostListener: called from the host's event thread.
        public void OnOrderChanged(Order order, EntityEventType eventType) => _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order, eventType));
        public void OnScreenChanged(IScreen screen) => _screenChanged.OnNext(screen);

        // INotificationService
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => _orderChanged;
        public IObservable<IScreen> ScreenChanged => _screenChanged;

        // IIntegrationService
        public string GetDataStorageDirectoryPath() => _dataDirectory;
        public string GetConfigsDirectoryPath() => _configDirectory;
    }

    /// <summary>An external operation handler living in the registering plugin's domain.</summary>
    internal class ExternalOperationHandler : MarshalByRefObject, IExternalOperationHandler
    {
        private readonly Func<(byte[] data, string sourceServiceName, int apiVersion, Guid operationLocalExecutionId), byte[]> _handler;
        public ExternalOperationHandler(Func<(byte[], string, int, Guid), byte[]> handler) { _handler = handler; }
        public override object InitializeLifetimeService() => null;
        public byte[] Invoke(byte[] data, string sourceServiceName, int apiVersion, Guid id) => _handler((data, sourceServiceName, apiVersion, id));
    }

    internal class Disposable : IDisposable
    {
        private Action _dispose;
        public Disposable(Action dispose) { _dispose = dispose; }
        public void Dispose() { _dispose?.Invoke(); _dispose = null; }
    }

    internal partial class OperationService : IOperationService
    {
        private readonly PluginDomain _domain;
        public OperationService(PluginDomain domain) { _domain = domain; }
        private HostState State => _domain.State;

        public ICredentials AuthenticateByPin(string pin) => State.AuthenticateByPin(pin);
        /// <summary>
        /// Always the first user of the host data, whatever PIN was used in AuthenticateByPin.
        /// </summary>
        public IUser GetCurrentUser() => State.Data.Users.First();

        /// <summary>
        /// The same list that GetAllProducts returns; no product is filtered out as inactive.
        /// </summary>
        public IReadOnlyList<IProduct> GetActiveProducts() => State.Data.Products;
        public IProduct GetProductById(Guid productId) => TryGetProductById(productId) ?? throw new Exceptions.EntityNotFoundException($"Product {productId} not found.");
        public IProduct TryGetProductById(Guid productId) => State.Data.Products.FirstOrDefault(p => p.Id == productId);
        public IReadOnlyList<IRemovalType> GetActiveRemovalTypes() => State.Data.RemovalTypes;

        public IReadOnlyList<IOrder> GetOrders(bool includeDeleted = false) => State.GetOrders().Where(o => includeDeleted || o.Status != OrderStatus.Deleted).ToList();
        public IOrder GetOrderById(Guid orderId) => TryGetOrderById(orderId) ?? throw new Exceptions.EntityNotFoundException($"Order {orderId} not found.");
        public IOrder TryGetOrderById(Guid orderId) => State.TryGetOrder(orderId);

        public IEditSession CreateEditSession() => new EditSession();
        public IEntitiesMap SubmitChanges(ICredentials credentials, IEditSession editSession)
            => State.Submit(credentials.UserId, ((EditSession)editSession).Commands);

        public bool TryEditCurrentOrder(Action<(IOrder order, IOperationService os, IViewManager vm)> action)
        {
            var id = State.CurrentOrderId;
            if (id == null) return false;
            action((GetOrderById(id.Value), this, _domain.ViewManager));
            return true;
        }

        /// <summary>
        /// In all three message calls the timeout argument is ignored; only the level tag, the text
        /// and the source are passed to the host state.
        /// </summary>
        public void AddNotificationMessage(string message, string source, TimeSpan? timeout = null) => State.AddMessage("notification", message, source);
        public void AddErrorMessage(string message, string source, TimeSpan? timeout = null) => State.AddMessage("error", message, source);
        public void AddWarningMessage(string message, string source, TimeSpan? timeout = null) => State.AddMessage("warning", message, source);

        public IDisposable RegisterExternalOperation(string serviceName, string operationName,
            Func<(byte[] data, string sourceServiceName, int apiVersion, Guid operationLocalExecutionId), byte[]> handler)
        {
            State.RegisterExternalOperation(_domain.LicenseModuleId, serviceName, operationName, new ExternalOperationHandler(x => handler(x)));
            return new Disposable(() => State.UnregisterExternalOperation(serviceName, operationName));
        }

        public IEnumerable<(int licenseModuleId, string serviceName, string operationName)> GetExternalOperations() => State.GetExternalOperations();

        /// <summary>
        /// The viewManager argument is ignored; the host gets this plugin's name as the caller
        /// instead.
        /// </summary>
        public byte[] CallExternalOperation(int licenseModuleId, string serviceName, string operationName, byte[] data, IViewManager viewManager = null)
            => State.CallExternalOperation(licenseModuleId, serviceName, operationName, data, _domain.PluginName);
    }

    /// <summary>Popups: shown on the host's console, answered from queued answers or the console.</summary>
    internal partial class ConsoleViewManager : IViewManager
    {
        private readonly HostState _state;
        public ConsoleViewManager(HostState state) { _state = state; }
        public void ShowOkPopup(string title, string message) => _state.AddMessage("popup", message, title);
        public void ShowClosePopup(string title, string message) => _state.AddMessage("popup", message, title);
        public bool ShowOkCancelPopup(string title, string message)
        {
            _state.AddMessage("popup", message, title);
            return _state.Answer(title, "ok") == "ok";
        }
    }

    internal class ConsoleLog : ILog
    {
        private readonly string _name;
        private readonly TextWriter _output;
        public ConsoleLog(string name, TextWriter output) { _name = name; _output = output; }
        private void Write(string level, string message) => _output.WriteLine($"{DateTime.Now:HH:mm:ss} {level} [{_name}] {message}");
        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, object arg0) => Info(string.Format(format, arg0));
        public void InfoFormat(string format, object arg0, object arg1) => Info(string.Format(format, arg0, arg1));
        public void InfoFormat(string format, object arg0, object arg1, object arg2) => Info(string.Format(format, arg0, arg1, arg2));
        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void WarnFormat(string format, object arg0) => Warn(string.Format(format, arg0));
        public void WarnFormat(string format, object arg0, object arg1) => Warn(string.Format(format, arg0, arg1));
        public void WarnFormat(string format, object arg0, object arg1, object arg2) => Warn(string.Format(format, arg0, arg1, arg2));
        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);
        public void ErrorFormat(string format, object arg0) => Error(string.Format(format, arg0));
        public void ErrorFormat(string format, object arg0, object arg1) => Error(string.Format(format, arg0, arg1));
        public void ErrorFormat(string format, object arg0, object arg1, object arg2) => Error(string.Format(format, arg0, arg1, arg2));
        public void ErrorFormat(string format, params object[] args) => Error(string.Format(format, args));
    }
}
