using System;
using System.IO;
using System.Linq;
using FrontHost;
using Get.Component.KioskExternalOperations.Handlers;
using RemoteServices;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Xunit;

namespace Plugins.Tests
{
    /// <summary>
    /// A plugin test's harness, linked into the test projects that drive a plugin as the kiosk does: the host state,
    /// the plugin started by PluginHost in its own domain (as FrontHost does) against its remote service's replacement
    /// on a free loopback port, and this test's domain attached to the same host as the kiosk plugin, calling the
    /// plugin's external operations through 010's BrirariaSender.
    /// </summary>
    public class PluginTestSession : IDisposable
    {
        public static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        public static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        public static readonly Guid Water = Guid.Parse("5e2d0000-0000-4000-8000-000000000204");
        public static readonly Guid Cash = Guid.Parse("5e2d0000-0000-4000-8000-000000000601");
        public static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "plugin-" + Guid.NewGuid().ToString("N"));
        private readonly string _operationsService;
        private readonly bool _tls;
        private readonly RemoteService _service;
        private IDisposable _server;
        private int _port;
        private BrirariaSender _sender;
        public readonly HostState State = HostState.Load(Path.Combine(Bin, "HostData.json"));
        public readonly Guid User;
        private readonly PluginHost _host;
        public string BaseUrl { get; private set; }

        /// <param name="operationsService">the service name the plugin's external operations are registered under</param>
        /// <param name="tls">the replacement is served over https (with the stand-in certificates)</param>
        public PluginTestSession(string operationsService, RemoteService service, bool tls = false)
        {
            (_operationsService, _service, _tls) = (operationsService, service, tls);
            ServiceUp();
            State.Output = TextWriter.Null;
            User = State.Data.Users[0].Id;
            _host = new PluginHost(State, _dir);
            // The kiosk plugin's side: this domain, attached to the same host.
            new PluginDomain().Attach(State, "kiosk", Path.Combine(_dir, "kiosk"), Path.Combine(_dir, "kiosk-config"));
        }

        /// <summary>Serves the replacement (again on its port after <see cref="ServiceDown"/>).</summary>
        public void ServiceUp()
        {
            if (_tls)
            {
                var server = new TlsRemoteServiceHost(_service, _port);
                (_server, _port, BaseUrl) = (server, server.Port, server.BaseUrl);
            }
            else
            {
                var server = new RemoteServiceHost(_service, _port);
                (_server, _port, BaseUrl) = (server, server.Port, server.BaseUrl);
            }
        }

        public void ServiceDown()
        {
            _server.Dispose();
            _server = null;
        }

        /// <summary>Adds the payment type to the host's data where it is not there yet.</summary>
        public void AddPaymentType(Guid id, string name, string paymentSystemKey)
        {
            if (State.Data.PaymentTypes.All(t => t.Id != id))
                State.Data.PaymentTypes.Add(new PaymentType { Id = id, Name = name, Kind = PaymentTypeKind.Card, PaymentSystemKey = paymentSystemKey });
        }

        /// <summary>Writes a file of the plugin's configs directory, as the installer puts it there.</summary>
        public void WriteConfig(string plugin, string file, string text)
        {
            var config = Path.Combine(_dir, "config", plugin);
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, file), text);
        }

        /// <summary>
        /// Starts the plugin (its assembly beside the tests). Given <paramref name="settings"/>, its .dll.config is written
        /// afresh with them applied: into this session's directory, or, from the file <paramref name="from"/> beside the
        /// tests, beside the plugin (a plugin that takes its .dll.config over and strips it).
        /// </summary>
        public void StartPlugin(string assembly, Func<string, string> settings = null, string from = null)
        {
            var plugin = Path.Combine(Bin, assembly + ".dll");
            if (settings == null)
                _host.Load(plugin);
            else if (from != null)
            {
                File.WriteAllText(plugin + ".config", settings(File.ReadAllText(Path.Combine(Bin, from))));
                _host.Load(plugin);
            }
            else
            {
                var config = Path.Combine(_dir, "plugin.config");
                File.WriteAllText(config, settings(File.ReadAllText(plugin + ".config")));
                _host.Load(plugin, config);
            }
        }

        public void Submit(params EditCommand[] commands)
        {
            State.Submit(User, commands.ToList());
            Assert.True(State.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        /// <summary>A new order of one of each product.</summary>
        public Guid NewOrder(params Guid[] products)
        {
            var id = Guid.NewGuid();
            Submit(new[] { new EditCommand { Kind = "CreateOrder", ItemId = id } }
                .Concat(products.Select(p => new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = p, Amount = 1 })).ToArray());
            return id;
        }

        /// <summary>A new order of one line of the product.</summary>
        public Guid NewOrder(Guid product, decimal amount)
        {
            var id = Guid.NewGuid();
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = id },
                new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = product, Amount = amount });
            return id;
        }

        /// <summary>The kiosk calls one of the plugin's external operations (the sender is made at the first call, once the plugin runs).</summary>
        public TResponse Call<TRequest, TResponse>(string operation, TRequest request)
            => (_sender ?? (_sender = new BrirariaSender())).CallExternalOperation<TRequest, TResponse>(_operationsService, request, operation);

        public void Dispose()
        {
            _sender?.Dispose();
            _host.Dispose();
            _server?.Dispose();
            Directory.Delete(_dir, true);
        }
    }
}
