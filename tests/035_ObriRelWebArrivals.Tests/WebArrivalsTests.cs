/*
 * Runs the WebArrivals plugin through PluginHost against an in-process WebArrivalsService and
 * checks what the plugin sends to that service. The host drives it through service cheques,
 * kitchen statuses, a button, an external operation and fiscal cheques. Each test instance loads a
 * fresh HostState and writes a copy of the plugin's config into its own temp directory, with the
 * service URL and API key replaced, before loading the plugin. Dispose stops the plugin, disposes
 * the service and deletes that directory. Reported looks reports up by (Org, order), so every
 * assertion on reports relies on the plugin reporting under that organization id. Most steps wait
 * on HostState.WaitIdle first, so the host has finished handling an event before the service's
 * state is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using FrontHost;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using RemoteServices;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Host;
using Xunit;

namespace ObriRel.WebArrivals.Tests
{
    /// <summary>The plugin runs in its own domain, started as FrontHost does, against the WebArrivals replacement.</summary>
    public sealed class WebArrivalsTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        /// <summary>
        /// Organization id under which the service keys order reports and load levels. Reported and
        /// the load-level assertion both look entries up by it.
        /// </summary>
        private static readonly Guid Org = Guid.Parse("5e2d0000-0000-4000-8000-000000000501");

        /// <summary>
        /// A unique directory per test instance, because xUnit creates a new instance for each
        /// test. It is removed recursively in Dispose.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "wa-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly PluginHost _host;
        /// <summary>
        /// The port is fixed when the instance is built and written into the config. The retry test
        /// can therefore bind the service to it after the plugin is already running.
        /// </summary>
        private readonly int _port = RemoteServiceHost.FreePort();
        /// <summary>
        /// Stays null when Start runs with serviceUp false until that test creates the service
        /// itself, which is why Dispose uses the null-conditional call.
        /// </summary>
        private RemoteServiceHost _service;

        public WebArrivalsTests()
        {
            _state.Output = TextWriter.Null;
            _host = new PluginHost(_state, _dir);
        }

        public void Dispose()
        {
            _host.Stop(); // each test starts the plugin again in this process
            _service?.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Reads the external number the plugin stamped on the order, through the IOrder interface
        /// that exposes it.
        /// </summary>
        private string Ext(Guid order) => ((Resto.Front.Api.Data.Orders.IOrder)_state.TryGetOrder(order)).ExternalNumber;
        /// <summary>
        /// Only usable once _service exists; before that this throws.
        /// </summary>
        private WebArrivalsService Service => (WebArrivalsService)_service.Service;
        private Guid User => _state.Data.Users[0].Id;

        /// <summary>
        /// With serviceUp false, nothing listens on _port, so the plugin's first reports fail. The
        /// key argument replaces the API key in the config; the default value leaves it unchanged.
        /// </summary>
        private void Start(bool serviceUp = true, string key = "test-api-key")
        {
            if (serviceUp) _service = new RemoteServiceHost(new WebArrivalsService(), _port);
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.WebArrivals.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            // The config template carries a fixed loopback address on port 5035 and the key
            // "test-api-key". Both are swapped so the plugin talks to this test's service with the
            // chosen key.
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:5035/", $"http://127.0.0.1:{_port}/").Replace("test-api-key", key));
            _host.Load(plugin, config);
        }

        /// <summary>
        /// Creates an order whose id is the CreateOrder ItemId and adds one Burger to it, in two
        /// separate submissions.
        /// </summary>
        private Guid NewOrder()
        {
            var id = Guid.NewGuid();
            _state.Submit(User, new List<EditCommand> { new EditCommand { Kind = "CreateOrder", ItemId = id } });
            _state.Submit(User, new List<EditCommand> { new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 1 } });
            return id;
        }

        private void Kitchen(Guid order, KitchenOrderItemProcessingStatus status)
        {
            // Sets the kitchen status and waits until the host is idle, so any report the plugin
            // makes for the status change has been handled before the caller asserts.
            _state.SetKitchenStatus(order, null, status);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// Null when the service never received a report for the order.
        /// </summary>
        private WebArrivalsService.OrderStatus Reported(Guid order) => Service.Orders.TryGetValue((Org, order), out var s) ? s : null;

        [Fact]
        public void ServiceCheque_StampsTheExternalNumberOnce_AndEachNewKitchenStatusIsReportedOnce()
        {
            Start();
            var order = NewOrder();
            _state.PrintServiceCheque(User, order);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            var number = _state.TryGetOrder(order).Number;
            Assert.Equal("W" + number, Ext(order));
            // The service counts reports per order. After the first service cheque it holds status
            // New, the stamped number "W" plus the order number, and a count of 1.
            Assert.Equal(("New", "W" + number, 1), (Reported(order).Status, Reported(order).ExternalOrderNumber, Reported(order).Reports));

            // Processing1 and Processing2 both report as CookingStarted. The count of 2 (New plus
            // one CookingStarted) shows that a repeat of the same status is not sent again.
            Kitchen(order, KitchenOrderItemProcessingStatus.Processing1);
            Kitchen(order, KitchenOrderItemProcessingStatus.Processing2);
            Assert.Equal(("CookingStarted", 2), (Reported(order).Status, Reported(order).Reports));
            Kitchen(order, KitchenOrderItemProcessingStatus.Served);
            // Served adds a third report, Done.
            Assert.Equal(("Done", 3), (Reported(order).Status, Reported(order).Reports));

            // A second Burger added after the first was served, followed by another service
            // cheque.
            _state.Submit(User, new List<EditCommand> { new EditCommand { Kind = "AddProduct", OrderId = order, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 1 } });
            _state.PrintServiceCheque(User, order);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // The external number stays as first stamped; it is not set a second time.
            Assert.Equal("W" + number, Ext(order));
            Assert.Equal("New", Reported(order).Status); // one new item and one served: the order is New again
        }

        [Fact]
        public void ClosedCafeSession_StopsReports()
        {
            Start();
            // The cafe session is opened and closed before the order exists, so the cheque is
            // printed with no open session and nothing reaches the service.
            _state.OpenCafeSession(User);
            _state.CloseCafeSession(User);
            var order = NewOrder();
            _state.PrintServiceCheque(User, order);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Null(Reported(order));
        }

        [Fact]
        public void WaitingTimeButton_ChoosesTheLoadLevelOnTheService()
        {
            Start();
            // The plugin's button is found by its caption prefix. QueueAnswer supplies "2" in
            // advance as the answer to the prompt the button raises.
            var button = _state.GetButtons().Single(b => b.Caption.StartsWith("WebArrivalsPlugin:"));
            _state.QueueAnswer("2");
            _state.PressButton(button.Id);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // Exactly one load level must be active for the organization, and it must be the one
            // named "Very busy".
            Assert.Equal("Very busy", Service.Loads[Org].Single(l => l.is_active).name);
            Assert.Contains(_state.Messages, m => m.StartsWith("popup: Время ожидания заказа задано успешно!"));
        }

        [Fact]
        public void KioskPrintOut_GetsTheStatusQr_AndOnlyOtherOrdersGetItOnTheCheque()
        {
            Start();
            // Polls for up to 30 s until the plugin has registered its external operation, because
            // the registration happens after loading.
            Assert.True(SpinWait.SpinUntil(() => _state.GetExternalOperations().Any(o => o.operationName == "additionalPrintInformation"), 30000)); // registered by the background start
            var kiosk = NewOrder();
            var other = NewOrder();
            // The request carries only the order id, serialized by ConvertToByteArray; the answer
            // bytes are read as UTF-8 JSON text.
            var request = new ExternalOperationRequest<Guid>(kiosk).ConvertToByteArray();
            var answer = Encoding.UTF8.GetString(_state.CallExternalOperation(21016318, "WebArrivalsPlugin", "additionalPrintInformation", request, "kiosk"));
            Assert.Contains("\"DataType\":\"Qr\"", answer);
            // The QR data is the service's status page URL built from the organization, the order
            // id and the order number.
            Assert.Contains($"order/status/info?orgId={Org}&id={kiosk}&number={_state.TryGetOrder(kiosk).Number}", answer);

            _state.PrintFiscalCheque(kiosk, false);
            // The kiosk order, which already got its QR through the operation, gets no qrcode tag
            // on its fiscal cheque. The other order does get one.
            Assert.DoesNotContain(_state.Messages, m => m.Contains("<qrcode>"));
            _state.PrintFiscalCheque(other, false);
            // The ampersand appears as &amp; because the cheque text is XML markup.
            Assert.Contains(_state.Messages, m => m.Contains($"<qrcode>http://127.0.0.1:{_port}/order/status/info?orgId={Org}&amp;id={other}"));

            var unknown = Encoding.UTF8.GetString(_state.CallExternalOperation(21016318, "WebArrivalsPlugin", "additionalPrintInformation",
                new ExternalOperationRequest<Guid>(Guid.NewGuid()).ConvertToByteArray(), "kiosk"));
            // An order id the host does not know gives an unsuccessful answer rather than a QR.
            Assert.Contains("\"IsSuccess\":false", unknown);
        }

        [Fact]
        public void ReportThatFailed_IsResentByTheQueueOnceTheServiceIsBack()
        {
            // The plugin starts with no service listening, so the cheque's report fails when first
            // sent.
            Start(serviceUp: false);
            var order = NewOrder();
            _state.PrintServiceCheque(User, order);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // The service comes up on the same port only after the host is idle.
            _service = new RemoteServiceHost(new WebArrivalsService(), _port);
            // Polls once a second for up to 90 s, waiting for the plugin's queue to resend the
            // report.
            for (var i = 0; i < 90 && Reported(order) == null; i++) Thread.Sleep(1000);
            Assert.Equal("New", Reported(order)?.Status);
        }

        [Fact]
        public void ServiceRefusingTheKey_LeavesTheReportQueued()
        {
            Start(key: "wrong");
            var order = NewOrder();
            _state.PrintServiceCheque(User, order);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // A wrong key leaves no report stored. The service still records requests to
            // order/status carrying the key "wrong", which shows the plugin keeps sending the
            // report.
            Assert.Null(Reported(order));
            Assert.True(SpinWait.SpinUntil(() => Service.Received.ToList().Any(r => r.Path.Contains("order/status") && r.Headers["X-Api-Key"] == "wrong"), 10000));
        }
    }
}
