// Stand-in host (see README, stubs): the one state that all plugins share. It lives in the host's
// own AppDomain; plugins reach it through remoting proxies and get copies of its entities.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.Host
{
    /// <summary>Called back in a plugin's domain when something happens in the host.</summary>
    public interface IHostListener
    {
        void OnOrderChanged(Order order, EntityEventType eventType);
        void OnScreenChanged(IScreen screen);
    }

    /// <summary>Handler of an external operation, living in the domain of the plugin that registered it.</summary>
    public interface IExternalOperationHandler
    {
        byte[] Invoke(byte[] data, string sourceServiceName, int apiVersion, Guid operationLocalExecutionId);
    }

    [Serializable]
    public partial class HostData
    {
        public List<User> Users = new List<User>();
        public List<ProductGroup> Groups = new List<ProductGroup>();
        public List<Product> Products = new List<Product>();
        public List<RemovalType> RemovalTypes = new List<RemovalType>();
        public User TryGetUser(Guid id) => Users.FirstOrDefault(u => u.Id == id);
    }

    [Serializable]
    public class OrderEditScreen : IOrderEditScreen
    {
        public OrderEditScreen(IOrder order) { Order = order; }
        public IOrder Order { get; }
    }

    [Serializable]
    public class OtherScreen : IUnknownScreen { }

    public partial class HostState : MarshalByRefObject
    {
        private readonly object _sync = new object();
        private readonly Dictionary<Guid, Order> _orders = new Dictionary<Guid, Order>();
        private readonly List<IHostListener> _listeners = new List<IHostListener>();
        private readonly List<(int moduleId, string service, string operation, IExternalOperationHandler handler)> _operations = new List<(int, string, string, IExternalOperationHandler)>();
        private readonly BlockingCollection<Action> _events = new BlockingCollection<Action>();
        private int _pendingEvents;
        private int _lastNumber;

        public HostData Data { get; }
        public List<string> Messages { get; } = new List<string>();
        public Guid? CurrentOrderId { get; private set; }
        public TextWriter Output { get; set; } = Console.Out;

        public HostState(HostData data)
        {
            Data = data;
            foreach (var product in Data.Products)
                product.Group = Data.Groups.FirstOrDefault(g => g.Id == product.GroupId);
            foreach (var group in Data.Groups)
                group.ParentGroup = Data.Groups.FirstOrDefault(g => g.Id == group.ParentId);
            new Thread(DispatchEvents) { IsBackground = true, Name = "host events" }.Start();
        }

        public static HostState Load(string jsonPath) => new HostState(JsonConvert.DeserializeObject<HostData>(File.ReadAllText(jsonPath)));

        public override object InitializeLifetimeService() => null;

        internal static T Copy<T>(T value)
        {
            if (value == null) return value;
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        // ---- events: delivered one at a time on the host's event thread, as the program does ----
        private void Raise(Action action)
        {
            Interlocked.Increment(ref _pendingEvents);
            _events.Add(action);
        }

        private void DispatchEvents()
        {
            foreach (var action in _events.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Output.WriteLine("[host] event handler failed: " + e.Message); }
                finally { Interlocked.Decrement(ref _pendingEvents); }
            }
        }

        /// <summary>Waits until every raised event (and what its handlers raised in turn) has been handled.</summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (Volatile.Read(ref _pendingEvents) > 0)
            {
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        public void AddListener(IHostListener listener) { lock (_sync) _listeners.Add(listener); }
        public void RemoveListener(IHostListener listener) { lock (_sync) _listeners.Remove(listener); }
        private T[] Listeners<T>() { lock (_sync) return _listeners.OfType<T>().ToArray(); }
        /// <summary>Calls the listeners of this kind at once, on this thread (a listener may refuse by throwing).</summary>
        private void CallListeners<T>(Action<T> call) { foreach (var listener in Listeners<T>()) call(listener); }
        private void RaiseScreenChanged(IScreen screen) { foreach (var listener in Listeners<IHostListener>()) Raise(() => listener.OnScreenChanged(screen)); }

        private void NotifyOrder(Order order, EntityEventType type)
        {
            var copy = Copy(order);
            foreach (var listener in Listeners<IHostListener>())
                Raise(() => listener.OnOrderChanged(copy, type));
        }

        // ---- messages ----
        public void AddMessage(string kind, string message, string source)
        {
            lock (_sync) Messages.Add($"{kind}: {message} ({source})");
            Output.WriteLine($"[{kind}] {source}: {message}");
        }

        // ---- popups: answered by answers queued beforehand (console command or test) ----
        private readonly Queue<string> _answers = new Queue<string>();
        public void QueueAnswer(string answer) { lock (_sync) _answers.Enqueue(answer); }
        public string Answer(string title, string defaultAnswer)
        {
            lock (_sync) return _answers.Count > 0 ? _answers.Dequeue() : defaultAnswer;
        }

        // ---- users ----
        public Credentials AuthenticateByPin(string pin)
        {
            var user = Data.Users.FirstOrDefault(u => !string.IsNullOrEmpty(pin) && u.Pin == pin);
            if (user == null) throw new AuthenticationException("No user with this PIN.");
            return new Credentials { UserId = user.Id };
        }

        // ---- orders ----
        public List<Order> GetOrders()
        {
            lock (_sync) return Copy(_orders.Values.ToList());
        }

        public Order TryGetOrder(Guid id)
        {
            lock (_sync) return _orders.TryGetValue(id, out var order) ? Copy(order) : null;
        }

        /// <summary>Applies the session's changes atomically; raises OrderChanged for every order touched.</summary>
        public EntitiesMap Submit(Guid userId, List<EditCommand> commands)
        {
            var changed = new Dictionary<Guid, EntityEventType>();
            var map = new EntitiesMap();
            lock (_sync)
            {
                var work = _orders.ToDictionary(o => o.Key, o => Copy(o.Value));
                foreach (var command in commands)
                {
                    Apply(work, command, changed);
                    if (command.Kind == "CreateOrder") work[command.ItemId].WaiterId = userId;
                }
                foreach (var id in changed.Keys)
                {
                    _orders[id] = work[id];
                    map.Orders[id] = Copy(work[id]);
                }
            }
            foreach (var entry in changed)
                NotifyOrder(map.Orders[entry.Key], entry.Value);
            return map;
        }

        private void Apply(Dictionary<Guid, Order> orders, EditCommand c, Dictionary<Guid, EntityEventType> changed)
        {
            if (c.Kind == "CreateOrder")
            {
                var guest = new OrderGuest { Id = Guid.NewGuid(), Name = "Guest 1" };
                orders[c.ItemId] = new Order { Id = c.ItemId, Number = ++_lastNumber, OpenTime = DateTime.Now, GuestList = { guest } };
                changed[c.ItemId] = EntityEventType.Created;
                return;
            }
            if (!orders.TryGetValue(c.OrderId, out var order)) throw new EntityNotFoundException($"Order {c.OrderId} not found.");
            // a closed order's external data may still be written (plugins mark closed orders)
            if ((order.Status == OrderStatus.Closed && !c.Kind.EndsWith("ExternalData")) || order.Status == OrderStatus.Deleted)
                throw new ConstraintViolationException($"Order {order.Number} is {order.Status} and can't be changed.");
            if (!changed.ContainsKey(order.Id)) changed[order.Id] = EntityEventType.Updated;
            var item = order.ItemList.FirstOrDefault(i => i.Id == c.ItemId);
            switch (c.Kind)
            {
                case "AddProduct":
                    var product = Data.Products.FirstOrDefault(p => p.Id == c.ProductId) ?? throw new EntityNotFoundException($"Product {c.ProductId} not found.");
                    var guest = order.GuestList.FirstOrDefault(g => g.Id == c.GuestId) ?? order.GuestList.FirstOrDefault();
                    order.ItemList.Add(new OrderProductItem
                    {
                        Id = c.ItemId, ProductInfo = product, Amount = c.Amount, Price = product.Price, GuestInfo = guest, Course = c.Course, WaitsCooking = order.Delivery != null,
                        SizeInfo = product.ScaleInfo?.SizeList.FirstOrDefault(s => s.Id == c.SizeId)
                    });
                    break;
                case "Amount":
                    Require(item, c).Amount = c.Amount;
                    break;
                case "Price":
                    Require(item, c).Price = c.Price;
                    break;
                case "Delete":
                    if (Require(item, c).PrintTime.HasValue) throw new ConstraintViolationException("A printed item is deleted with a removal type.");
                    order.ItemList.Remove(item);
                    break;
                case "DeletePrinted":
                    foreach (var id in c.ItemIds)
                        Require(order.ItemList.FirstOrDefault(i => i.Id == id), c).Deleted = true;
                    break;
                case "Print":
                    foreach (var i in order.ItemList.Where(i => i.PrintTime == null)) i.PrintTime = DateTime.Now;
                    break;
                case "Close":
                    order.Status = OrderStatus.Closed;
                    order.CloseTime = DateTime.Now;
                    break;
                case "DeleteOrder":
                    order.Status = OrderStatus.Deleted;
                    changed[order.Id] = EntityEventType.Removed;
                    break;
                default:
                    if (!EditKinds.TryGetValue(c.Kind, out var apply)) throw new NotSupportedException(c.Kind);
                    apply(this, order, c);
                    break;
            }
        }

        /// <summary>Edit kinds added by other parts of the host: (state, order being changed, command).</summary>
        public static readonly Dictionary<string, Action<HostState, Order, EditCommand>> EditKinds = new Dictionary<string, Action<HostState, Order, EditCommand>>();

        private static OrderProductItem Require(OrderProductItem item, EditCommand c)
            => item ?? throw new EntityNotFoundException($"Item {c.ItemId} not found in order {c.OrderId}.");

        // ---- the order on screen (the cashier's edit screen) ----
        public void ShowOrder(Guid? orderId)
        {
            IScreen screen;
            lock (_sync)
            {
                CurrentOrderId = orderId;
                screen = orderId.HasValue ? new OrderEditScreen(Copy(_orders[orderId.Value])) : (IScreen)new OtherScreen();
            }
            RaiseScreenChanged(screen);
        }

        // ---- external operations, registered by one plugin and called by another ----
        public void RegisterExternalOperation(int moduleId, string service, string operation, IExternalOperationHandler handler)
        {
            lock (_sync)
            {
                if (_operations.Any(o => o.service == service && o.operation == operation))
                    throw new InvalidOperationException($"Operation {service}/{operation} is already registered.");
                _operations.Add((moduleId, service, operation, handler));
            }
        }

        public void UnregisterExternalOperation(string service, string operation)
        {
            lock (_sync) _operations.RemoveAll(o => o.service == service && o.operation == operation);
        }

        public List<(int licenseModuleId, string serviceName, string operationName)> GetExternalOperations()
        {
            lock (_sync) return _operations.Select(o => (o.moduleId, o.service, o.operation)).ToList();
        }

        public byte[] CallExternalOperation(int moduleId, string service, string operation, byte[] data, string sourceService)
        {
            IExternalOperationHandler handler;
            lock (_sync)
                handler = _operations.FirstOrDefault(o => o.moduleId == moduleId && o.service == service && o.operation == operation).handler;
            if (handler == null) throw new EntityNotFoundException($"External operation {service}/{operation} of module {moduleId} is not registered.");
            // Every call passes API version 1 and a fresh execution id, whatever plugin makes it.
            // The program passes the API version the calling plugin uses.
            return handler.Invoke(data, sourceService, 1, Guid.NewGuid());
        }
    }
}
