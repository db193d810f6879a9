/*
 * Sets up one loyalty test run. It loads the host data, starts a replacement of the plugin's
 * remote service, rewrites the plugin config to point at it, loads the plugin in a PluginHost and
 * attaches this domain as the kiosk. Tests then place orders with NewOrder, call plugin operations
 * through Call, and read orders with Order, which first waits for the host to go idle.
 * PayRestAndClose finishes an order. Dispose stops the sender, the plugin host and the remote
 * service, then deletes the temp directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FrontHost;
using Get.Component.KioskExternalOperations.Handlers;
using RemoteServices;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;

namespace KioskLoyalty.Tests
{
    /// <summary>
    /// A kiosk loyalty plugin started by PluginHost in its own domain (as FrontHost does) against its
    /// remote service's replacement on a free loopback port; this test's domain plays the kiosk plugin,
    /// calling the operations through 010's BrirariaSender and the host's CallExternalOperation.
    /// </summary>
    public sealed class KioskSession : IDisposable
    {
        /// <summary>
        /// These product and payment type ids reach the test classes through using static.
        /// </summary>
        public static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        public static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        public static readonly Guid Cash = Guid.Parse("5e2d0000-0000-4000-8000-000000000601");
        /// <summary>
        /// This is the payment type whose PaymentSystemKey matches the given key. A missing or
        /// duplicated key makes Single throw in the constructor.
        /// </summary>
        public Guid BonusType { get; }

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "kl-" + Guid.NewGuid().ToString("N"));
        private readonly PluginHost _host;
        private readonly RemoteServiceHost _remote;
        private readonly BrirariaSender _sender;
        private readonly string _serviceName;
        public readonly HostState State = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        public Guid User => State.Data.Users[0].Id;

        public KioskSession(string assembly, RemoteService service, string paymentSystemKey, string serviceName)
        {
            State.Output = TextWriter.Null;
            BonusType = State.Data.PaymentTypes.Single(t => t.PaymentSystemKey == paymentSystemKey).Id;
            _remote = new RemoteServiceHost(service);
            _serviceName = serviceName;
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assembly + ".dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            // Each loopback URL with a port in the shipped config is replaced by the remote host's
            // BaseUrl, so the plugin talks to the replacement service.
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(plugin + ".config"), @"http://127\.0\.0\.1:\d+/", _remote.BaseUrl));
            _host = new PluginHost(State, _dir);
            _host.Load(plugin, config);
            // The kiosk side gets its own directory and config path under the same temp directory,
            // so Dispose removes them too.
            new PluginDomain().Attach(State, "kiosk", Path.Combine(_dir, "kiosk"), Path.Combine(_dir, "kiosk-config"));
            _sender = new BrirariaSender();
        }

        public TResponse Call<TRequest, TResponse>(string operation, TRequest request)
            => _sender.CallExternalOperation<TRequest, TResponse>(_serviceName, request, operation);

        /// <summary>
        /// Waits up to 30 seconds for pending commands, ignoring a timeout, then returns whatever
        /// TryGetOrder gives for the id.
        /// </summary>
        public Order Order(Guid id) { State.WaitIdle(TimeSpan.FromSeconds(30)); return State.TryGetOrder(id); }

        public Guid NewOrder(params Guid[] products)
        {
            var id = Guid.NewGuid();
            // Creation and all product lines go in one Submit, each product with amount 1. The
            // call does not wait, so callers read the order through Order, which does.
            State.Submit(User, new[] { new EditCommand { Kind = "CreateOrder", ItemId = id } }
                .Concat(products.Select(p => new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = p, Amount = 1 })).ToList());
            return id;
        }

        /// <summary>The kiosk pays the rest in cash and closes the order through its own operations (silently).</summary>
        public void PayRestAndClose(Guid orderId)
        {
            var order = Order(orderId);
            // Cash covers exactly ResultSum minus PaidSum, so after any bonus payment the order is
            // fully paid before PayOrder.
            State.AddPayment(User, orderId, Cash, order.ResultSum - order.PaidSum);
            State.PayOrder(User, orderId, true);
            // Waiting here makes the plugin's reaction to the closing visible to the caller's next
            // assertion.
            State.WaitIdle(TimeSpan.FromSeconds(30));
        }

        public void Dispose()
        {
            _sender.Dispose();
            _host.Dispose();
            _remote.Dispose();
            Directory.Delete(_dir, true);
        }
    }
}
