/*
 * Runs the WelsaRix plugin through PluginHost against a WelsaRixService replacement served over
 * HTTP, which also offers a websocket. The tests check open prices, status postbacks, remote
 * commands sent over the socket, and the start-up check of terminal groups. The replacement and
 * its server are built in the constructor. Start rewrites the HTTP and websocket addresses in the
 * plugin's config template and loads the plugin. Every test works on the single order id _orderId,
 * which NewOrder creates and shows. Postback polls the replacement's recorded postbacks for that
 * order and a given status code. Until retries up to 150 times at 100 ms, about 15 s, before
 * asserting.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using FrontHost;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;

namespace SymeVo.WelsaRix.Tests
{
    /// <summary>The plugin as FrontHost starts it, against the WelsaRix replacement (HTTP and websocket).</summary>
    public sealed class WelsaRixTests : IDisposable
    {
        /// <summary>
        /// Product and size ids from the host data. NewOrder always adds the burger in size Large.
        /// </summary>
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201"), Large = Guid.Parse("5e2d0000-0000-4000-8000-000000000312");
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203"), Water = Guid.Parse("5e2d0000-0000-4000-8000-000000000204");
        private static readonly Guid Card = Guid.Parse("5e2d0000-0000-4000-8000-000000000602");

        /// <summary>
        /// This one instance serves HTTP through _server and is also used directly for postbacks,
        /// the websocket URL and the commands.
        /// </summary>
        private readonly WelsaRixService _api = new SlowPrices();
        private readonly RemoteServiceHost _server;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "wr-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly PluginHost _host;
        private readonly Guid _user;
        /// <summary>
        /// One order id per test instance, shared by NewOrder, Order and Postback.
        /// </summary>
        private readonly Guid _orderId = Guid.NewGuid();

        /// <summary>The replacement answering its price list after a pause, as a service over the network does.</summary>
        private sealed class SlowPrices : WelsaRixService
        {
            /// <summary>
            /// Holds the price list answer for 300 ms. The price assertion in OpenPricesAreSet
            /// therefore also checks that the plugin finished each event before the next, despite
            /// the pause.
            /// </summary>
            public override Response Handle(Request r)
            {
                if (r.Path.Contains("current_prices")) Thread.Sleep(300);
                return base.Handle(r);
            }
        }

        public WelsaRixTests()
        {
            _server = new RemoteServiceHost(_api);
            _state.Output = TextWriter.Null;
            _user = _state.Data.Users[0].Id;
            // Marks the three products as open-price in the loaded data before the plugin loads,
            // so their prices can be set on the order.
            foreach (var p in _state.Data.Products.Where(p => p.Id == Burger || p.Id == Cola || p.Id == Water)) p.CanSetOpenPrice = true;
            _host = new PluginHost(_state, _dir);
        }

        private void Start()
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SymeVo.WelsaRix.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            // Points both the HTTP base address and the websocket address in the config at the
            // replacement.
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:9038/", _server.BaseUrl).Replace("ws://127.0.0.1:9138", _api.WsUrl));
            _host.Load(plugin, config);
        }

        public void Dispose()
        {
            // The plugin is disposed before the server and the replacement it talks to.
            _host.Dispose();
            _server.Dispose();
            _api.Dispose();
            Directory.Delete(_dir, true);
        }

        private static void Until(Func<bool> condition)
        {
            // The condition is evaluated once more inside the assertion, so a condition that turns
            // true on the last try still passes.
            for (var i = 0; i < 150 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        private Order Order => _state.TryGetOrder(_orderId);

        /// <summary>A new order on the screen, with the given products (size Large for the burger).</summary>
        private void NewOrder(params Guid[] products)
        {
            // The order is created, shown, and the host waited idle before any product is added.
            // Adding products is then a separate step.
            _state.Submit(_user, new[] { new EditCommand { Kind = "CreateOrder", ItemId = _orderId } }.ToList());
            _state.ShowOrder(_orderId);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            foreach (var product in products)
                _state.Submit(_user, new[] { new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = Guid.NewGuid(), ProductId = product, SizeId = product == Burger ? Large : Guid.Empty, Amount = 1 } }.ToList());
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// Captures the last postback for this order with the given status code inside the Until
        /// condition, and returns it once one exists.
        /// </summary>
        private JObject Postback(int status) { JObject found = null; Until(() => (found = _api.Postbacks.LastOrDefault(p => (Guid)p["OrderId"] == _orderId && (int)p["Status"] == status)) != null); return found; }

        private JObject Command(string method, object parameters)
        {
            // Waits up to 15 s for the plugin's websocket connection, then sends the command and
            // waits up to 30 s for its reply object.
            Assert.True(_api.WaitConnected(TimeSpan.FromSeconds(15)));
            return _api.Command(method, JObject.FromObject(parameters), TimeSpan.FromSeconds(30));
        }

        [Fact]
        public void OpenPricesAreSet_ClosedOrderIsReported()
        {
            Start();
            NewOrder(Burger, Cola);
            Assert.Equal(new[] { 450m, 130m }, Order.ItemList.Select(i => i.Price)); // each event handled before the next
            // 450 plus 130 makes 580, so the card payment covers the order exactly.
            _state.AddPayment(_user, _orderId, Card, 580);
            _state.PayOrder(_user, _orderId, false);
            var sent = Postback(4);
            // Status 4 is posted after payment, with the items in order and the burger's Large
            // size on the first item.
            Assert.Equal(new[] { Burger, Cola }, sent["Items"].Select(i => (Guid)i["Product"]["Id"]));
            Assert.Equal(Large, (Guid)sent["Items"][0]["Size"]["Id"]);
        }

        [Fact]
        public void ClosedOrder_AFractionalAmountIsSentWithAPoint_OnACommaLocale()
        {
            Start();
            // Switches the plugin's AppDomain to ru-RU, where the decimal separator is a comma. An
            // amount of 1.5 must still be sent as "1.5".
            _host.Plugins[0].Domain.DoCallBack(() => Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU"));
            NewOrder();
            _state.Submit(_user, new[] { new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = Guid.NewGuid(), ProductId = Cola, Amount = 1.5m } }.ToList());
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // Pays exactly the order's ResultSum, so the payment matches whatever price the plugin
            // set for 1.5 colas.
            _state.AddPayment(_user, _orderId, Card, Order.ResultSum);
            _state.PayOrder(_user, _orderId, false);
            Assert.Equal("1.5", (string)Postback(4)["Items"][0]["Amount"]);
        }

        [Fact]
        public void KitchenStatusesAreReported()
        {
            Start();
            NewOrder(Cola);
            // The origin name is set before the service cheque is printed.
            _state.Submit(_user, new[] { new EditCommand { Kind = "OriginName", OrderId = _orderId, Name = "welsarix" } }.ToList());
            _state.PrintServiceCheque(_user, _orderId);
            Postback(1); // cooking pending
            _state.SetKitchenStatus(_orderId, null, KitchenOrderItemProcessingStatus.Processed);
            Postback(3); // cooking completed
        }

        [Fact]
        public void RemoteCommands_UpdateStocks_CloseOrder_DeleteOrder()
        {
            Start();
            // An empty price list is answered with an error rather than applied.
            Assert.Equal("UpdatePricesRequest is null or empty", (string)Command("UpdateStocks", new { updatePricesRequest = new object[0] }).SelectToken("error.message"));
            var unknown = Guid.NewGuid();
            // CloseOrder and DeleteOrder for an unknown id both answer with the same not-found
            // message.
            Assert.Equal($"Order not found by id '{unknown}'", (string)Command("CloseOrder", new { orderId = unknown, paymentTypeId = Card, sum = 90 }).SelectToken("error.message"));
            Assert.Equal($"Order not found by id '{unknown}'", (string)Command("DeleteOrder", new { orderId = unknown, reason = "", paygineOrderId = 0 }).SelectToken("error.message"));
            // Water is not sold by the service: its order is not reported until UpdateStocks names it.
            Assert.Equal("OK", (string)Command("UpdateStocks", new { updatePricesRequest = new[] { new { product_id = Water, size_id = (string)null, price = 90, name = "Water" } } })["result"]["Result"]);
            NewOrder(Water);
            // The price of 90 named in UpdateStocks is applied to the Water item once it is added.
            Until(() => Order.ItemList[0].Price == 90);
            // Closing by remote command leaves the order Closed with a kitchen order, and posts
            // status 4 naming Water.
            Assert.Equal("OK", (string)Command("CloseOrder", new { orderId = _orderId, paymentTypeId = Card, sum = 90 })["result"]["Result"]);
            Until(() => Order.Status == OrderStatus.Closed);
            Assert.NotNull(_state.TryGetKitchenOrderByOrder(_orderId));
            Assert.Equal(Water, (Guid)Postback(4)["Items"][0]["Product"]["Id"]);

            var second = Guid.NewGuid();
            _state.Submit(_user, new[] { new EditCommand { Kind = "CreateOrder", ItemId = second } }.ToList());
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // A second order is deleted by remote command; it ends up Deleted and status 5 is
            // posted for it.
            Command("DeleteOrder", new { orderId = second, reason = "guest left", paygineOrderId = 7 });
            Until(() => _state.TryGetOrder(second).Status == OrderStatus.Deleted);
            Until(() => _api.Postbacks.Any(p => (Guid)p["OrderId"] == second && (int)p["Status"] == 5));
        }

        [Fact]
        public void UnknownTerminalGroup_ShutsThePluginDown()
        {
            // With no terminal groups on the replacement, the plugin stops at start-up and the
            // host records an "Incorrect token" message.
            _api.TerminalGroups.Clear();
            Start();
            Assert.Contains(_state.Messages, m => m.Contains("Incorrect token"));
        }
    }
}
