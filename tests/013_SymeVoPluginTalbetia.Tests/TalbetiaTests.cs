/*
 * Runs a bar terminal and a main terminal as two copies of the plugin on one shared HostState,
 * with a loopback 1C service whose Orders table the tests read. Start rewrites the plugin's
 * shipped config for each role and loads it into its own PluginHost. The helpers play the cashier
 * (NewOrder, Show, SwipeCard) and 1C (Hook calls the plugin's HTTP listener on _hookPort). Every
 * helper waits for the host to go idle, so assertions see finished event handling. Orders sent to
 * 1C are read back from Club.Orders, keyed first by counterparty and then by the order id's text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using FrontHost;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;

namespace SymeVo.Plugin.Talbetia.Tests
{
    /// <summary>
    /// A bar terminal and the main terminal (two plugin copies, each started as FrontHost does, on one
    /// host state) and the club's 1C replacement on loopback; the test plays the cashier and 1C.
    /// </summary>
    public sealed class TalbetiaTests : IDisposable
    {
        /// <summary>
        /// These ids must match products and payment types in HostData.json. The asserted totals
        /// give 470.5 for one Burger and one Cola.
        /// </summary>
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        private static readonly Guid Cash = Guid.Parse("5e2d0000-0000-4000-8000-000000000601");
        private static readonly Guid Prepay = Guid.Parse("5e2d0000-0000-4000-8000-000000000602");

        /// <summary>
        /// Unique per test instance, so no two instances share config files or plugin data. Dispose
        /// deletes the directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "talbetia-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// One state per test instance, shared by both plugin copies. This is how the main terminal
        /// sees and closes orders that the bar terminal created.
        /// </summary>
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly RemoteServiceHost _club = new RemoteServiceHost(new Club1CService());
        /// <summary>
        /// Picked before any Start call, because the config rewrite puts it in place of 18081 and
        /// Hook sends its requests to it.
        /// </summary>
        private readonly int _hookPort = RemoteServiceHost.FreePort();
        private readonly List<PluginHost> _hosts = new List<PluginHost>();
        private readonly HttpClient _http = new HttpClient();

        /// <summary>
        /// Host console output is discarded. Assertions read _state.Messages instead.
        /// </summary>
        public TalbetiaTests() { _state.Output = TextWriter.Null; }

        private Club1CService Club => (Club1CService)_club.Service;

        public void Dispose()
        {
            // Hosts are disposed first, then the 1C service, then the directory. An IOException
            // from the delete is swallowed so cleanup cannot fail a test.
            foreach (var host in _hosts) host.Dispose();
            _club.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Writes _dir/&lt;role&gt;.config and keeps plugin data under _dir/&lt;role&gt;, so the
        /// two roles never collide. Each Replace only works if its literal text appears exactly in
        /// the shipped config; otherwise it silently changes nothing.
        /// </summary>
        private void Start(bool main, string password = "bar-pass")
        {
            var role = main ? "main" : "bar";
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SymeVo.Plugin.Talbetia.dll");
            var config = Path.Combine(_dir, role + ".config");
            Directory.CreateDirectory(_dir);
            // For main = true the last Replace turns "<value>False" into "<value>True", because
            // bool.ToString gives "True". The password Replace lets a test feed 1C wrong
            // credentials.
            File.WriteAllText(config, File.ReadAllText(plugin + ".config")
                .Replace("http://127.0.0.1:18080/", _club.BaseUrl).Replace("18081", _hookPort.ToString())
                .Replace("<value>bar-pass</value>", $"<value>{password}</value>")
                .Replace("IsMainTerminal\" serializeAs=\"String\"><value>False", "IsMainTerminal\" serializeAs=\"String\"><value>" + main));
            var host = new PluginHost(_state, Path.Combine(_dir, role));
            _hosts.Add(host);
            host.Load(plugin, config);
            // Waits until the plugin's startup work has finished, including its credential check
            // against 1C.
            Idle();
        }

        /// <summary>
        /// Fails the test if the host is still busy after 30 seconds.
        /// </summary>
        private void Idle() => Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));

        /// <summary>
        /// Sends one batch: CreateOrder, then one AddProduct with amount 1 and a fresh item id for
        /// each product. Returns the order id.
        /// </summary>
        private Guid NewOrder(params Guid[] products)
        {
            var id = Guid.NewGuid();
            var commands = new List<EditCommand> { new EditCommand { Kind = "CreateOrder", ItemId = id } };
            commands.AddRange(products.Select(p => new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = p, Amount = 1 }));
            Submit(commands.ToArray());
            return id;
        }

        private void Submit(params EditCommand[] commands)
        {
            // Every edit is made as the first user in the host data, and the call then waits for
            // idle.
            _state.Submit(_state.Data.Users[0].Id, commands.ToList());
            Idle();
        }

        /// <summary>
        /// Passing null leaves the order screen. On the bar terminal, leaving the screen is what
        /// sends the order to 1C.
        /// </summary>
        private void Show(Guid? orderId)
        {
            _state.ShowOrder(orderId);
            Idle();
        }

        private IOrder Order(Guid id) => _state.TryGetOrder(id);

        /// <summary>The plugin's async handlers answer 1C after the host's event is handled.</summary>
        private static string Eventually(Func<string> read, string expected)
        {
            // Polls up to 100 times, 50 ms apart (about 5 s). It returns the last read so a failed
            // assertion shows the actual value.
            for (var i = 0; i < 100 && read() != expected; i++) System.Threading.Thread.Sleep(50);
            return read();
        }

        /// <summary>
        /// Returns null when 1C holds no orders for "bar-1" or does not hold this id.
        /// </summary>
        private JObject ClubOrder(Guid id) => Club.Orders.TryGetValue("bar-1", out var orders) && orders.TryGetValue(id.ToString(), out var o) ? o : null;

        /// <summary>The cashier of the bar opens an order, the guest's bracelet is swiped, the cashier leaves the order.</summary>
        private Guid BarOrder(string bracelet = ";100001?")
        {
            var id = NewOrder(Burger, Cola);
            Show(id);
            // The swipe must be accepted. The idle wait lets the token binding finish before the
            // order screen is left.
            Assert.True(_state.SwipeCard(bracelet));
            Idle();
            Show(null);
            return id;
        }

        /// <summary>
        /// Sends a GET when body is null and a JSON POST otherwise. The apikey header is omitted
        /// when apikey is null. The call blocks on Result, then waits for idle so the plugin's
        /// handling of the request is done.
        /// </summary>
        private HttpStatusCode Hook(string pathAndQuery, string body = null, string apikey = "club-key")
        {
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, $"http://127.0.0.1:{_hookPort}/{pathAndQuery}");
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            if (apikey != null) request.Headers.Add("apikey", apikey);
            var status = _http.SendAsync(request).Result.StatusCode;
            Idle();
            return status;
        }

        /// <summary>
        /// For example, CloseBody("Cash", id) builds
        /// {"result":true,"data":{"club_id":"club-1","counterparty_id":"bar-1","orders":[{"order_externalNumber":"&lt;id&gt;"}],"payment_type":"Cash"}}.
        /// </summary>
        private static string CloseBody(string kind, params Guid[] orders)
            => new JObject { ["result"] = true, ["data"] = new JObject { ["club_id"] = "club-1", ["counterparty_id"] = "bar-1",
                ["orders"] = new JArray(orders.Select(o => new JObject { ["order_externalNumber"] = o.ToString() })), ["payment_type"] = kind } }.ToString();

        [Fact]
        public void Bar_SwipedBraceletBindsTheGuestsTokenToTheOrder()
        {
            Start(main: false);
            var id = NewOrder(Burger);
            Show(id);
            // The surrounding spaces show that the swiped track is trimmed before 1C looks up
            // bracelet 100002.
            Assert.True(_state.SwipeCard(" ;100002? "));
            Idle();
            Assert.Equal("guest-token-100002", Order(id).TryGetOrderExternalDataByKey("UserToken"));
            Assert.Contains(_state.Messages, m => m.Contains("Браслет гостя привязан к заказу"));
        }

        [Fact]
        public void Bar_UnknownBraceletGivesTheBaseUserAnd1CsComment()
        {
            Start(main: false);
            var id = NewOrder(Burger);
            Show(id);
            // 1C has no guest for this bracelet, so the order gets the base user's token and 1C's
            // comment is shown.
            Assert.True(_state.SwipeCard(";999999?"));
            Idle();
            Assert.Equal("base-user-token", Order(id).TryGetOrderExternalDataByKey("UserToken"));
            Assert.Contains(_state.Messages, m => m.Contains("Браслет 999999 не выдан гостю"));
        }

        [Fact]
        public void OrderScreen_WarnsWhileNoBraceletIsBound()
        {
            Start(main: false);
            var id = NewOrder(Burger);
            Show(id);
            // The warning appears once on first display. After a swipe and a redisplay the count
            // is still one, so no new warning was added.
            Assert.Single(_state.Messages, m => m.Contains("Браслет не привязан к заказу"));
            Assert.True(_state.SwipeCard(";100001?"));
            Show(null);
            Show(id);
            Assert.Single(_state.Messages, m => m.Contains("Браслет не привязан к заказу"));
        }

        [Fact]
        public void Bar_LeavingAnOrderSendsItTo1C_OnceAChange_AndBindsItOnTheMainTerminal()
        {
            // The main terminal starts first, then the bar terminal. Both run on the same state.
            Start(main: true);
            Start(main: false);
            var id = BarOrder();
            var sent = ClubOrder(id);
            Assert.Equal("guest-token-100001", (string)sent["user_token"]);
            Assert.Equal(470.5m, (decimal)sent["TotalSum"]);
            Assert.Equal(new[] { "Burger", "Cola 0.5" }, sent["Order_List"].Select(l => (string)l["Dish_Name"]));
            // The first send of an order carries isedit false, with the 470.5 total and both dish
            // names.
            Assert.False((bool)sent["isedit"]);
            Assert.DoesNotContain(_state.Messages, m => m.Contains("главную кассу"));

            Show(id);
            Show(null);
            // Showing and leaving without any change does not resend, so versions stays 1.
            Assert.Equal(1, (int)ClubOrder(id)["versions"]);
            Show(id);
            // Adding two more Cola changes the order, so leaving it sends a second version marked
            // as an edit.
            Submit(new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = Cola, Amount = 2 });
            Show(null);
            Assert.Equal(2, (int)ClubOrder(id)["versions"]);
            Assert.True((bool)ClubOrder(id)["isedit"]);
        }

        [Fact]
        public void Bar_DeletedUnpaidOrderIsReturnedTo1C()
        {
            Start(main: false);
            var id = BarOrder();
            Submit(new EditCommand { Kind = "DeleteOrder", OrderId = id });
            // The plugin reports the return asynchronously, so the test polls.
            Assert.Equal("returned", Eventually(() => (string)ClubOrder(id)["state"], "returned"));
        }

        [Fact]
        public void Hook_ClosesOrdersPaidIn1C_WithThePaymentKindsType()
        {
            Start(main: true);
            Start(main: false);
            var id = BarOrder();
            // 1C pays the bar order in cash through the hook. The main terminal closes it with one
            // Cash payment for the full 470.5.
            Assert.Equal(HttpStatusCode.OK, Hook("order/close", CloseBody("Cash", id)));
            var order = Order(id);
            Assert.Equal(OrderStatus.Closed, order.Status);
            Assert.Equal(Cash, order.Payments.Single().Type.Id);
            Assert.Equal(470.5m, order.Payments.Single().Sum);
        }

        [Fact]
        public void Hook_AnUnknownOrderIsShownAndTheOthersClosed_APrepayProcessesTheItemItAdded()
        {
            Start(main: true);
            var id = NewOrder(Burger);
            // The unknown id comes first, yet the known order is still closed. The unknown one
            // produces a message asking for manual closing.
            Assert.Equal(HttpStatusCode.OK, Hook("order/close", CloseBody("Cash", Guid.NewGuid(), id)));
            Assert.Equal(OrderStatus.Closed, Order(id).Status);
            Assert.Contains(_state.Messages, m => m.Contains("Требуется закрыть вручную"));
            var prepaid = NewOrder(Burger);
            // The order already holds a 100 cash payment. Closing it as a prepay still leaves a
            // Prepay payment flagged IsPrepay.
            _state.AddPayment(_state.Data.Users[0].Id, prepaid, Cash, 100);
            Hook("order/close", CloseBody("Prerpay", prepaid));
            Assert.True(Order(prepaid).Payments.Single(p => p.Type.Id == Prepay).IsPrepay);
        }

        [Fact]
        public void Main_ClosedOrderIsReportedTo1CForTheBarItCameFrom()
        {
            Start(main: true);
            Start(main: false);
            var id = BarOrder();
            Hook("order/close", CloseBody("NonCash", id));
            // The closed order is reported to "bar-1", the counterparty the bar terminal sent it
            // under.
            Assert.Equal("closed", Eventually(() => (string)ClubOrder(id)["state"], "closed"));
        }

        [Fact]
        public void Hook_PrepayKindIsProcessedAsPrepayBeforeClosing()
        {
            Start(main: true);
            var id = NewOrder(Burger);
            Assert.Equal(HttpStatusCode.OK, Hook("order/close", CloseBody("Prerpay", id)));
            Assert.Equal(OrderStatus.Closed, Order(id).Status);
            Assert.Equal(Prepay, Order(id).Payments.Single().Type.Id);
        }

        [Fact]
        public void Hook_RefusesAWrongApikey_AndABodyWithoutOrders()
        {
            Start(main: true);
            var id = NewOrder(Burger);
            // A wrong key and a missing header both give 401. A body without orders gives 400.
            // None of them touch the order, which stays New.
            Assert.Equal(HttpStatusCode.Unauthorized, Hook("order/close", CloseBody("Cash", id), apikey: "wrong"));
            Assert.Equal(HttpStatusCode.Unauthorized, Hook($"order/bindOrderToCounterparty?orderId={id}&counterpartyId=bar-1", apikey: null));
            Assert.Equal(HttpStatusCode.BadRequest, Hook("order/close", "{\"result\":true,\"data\":{\"payment_type\":\"Cash\"}}"));
            Assert.Equal(OrderStatus.New, Order(id).Status);
        }

        [Fact]
        public void Hook_BindOrderToCounterparty_IsWhatTheClosedReportUses()
        {
            Start(main: true);
            var id = NewOrder(Burger);
            // Seeds an open record under "bar-2" so the test can check that the closed report goes
            // there and not to "bar-1".
            Club.Orders["bar-2"] = new Dictionary<string, JObject> { [id.ToString()] = new JObject { ["state"] = "open" } };
            Assert.Equal(HttpStatusCode.OK, Hook($"order/bindOrderToCounterparty?orderId={id}&counterpartyId=bar-2"));
            Hook("order/close", CloseBody("Other", id));
            Assert.Equal("closed", Eventually(() => (string)Club.Orders["bar-2"][id.ToString()]["state"], "closed"));
        }

        [Fact]
        public void Start_WithCredentials1CRefuses_ShutsThePluginDown()
        {
            // With 1C refusing the password, the plugin logs a config-check message and asks the
            // host to shut it down.
            Start(main: false, password: "wrong");
            Assert.Contains(_state.Messages, m => m.Contains("Проверьте правильность заполнения конфигурационного файла"));
            Assert.Contains(_state.Messages, m => m.Contains("asked to be shut down"));
        }
    }
}
