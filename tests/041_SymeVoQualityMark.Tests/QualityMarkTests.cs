/*
 * Runs the QualityMark plugin through PluginHost, with a QualityMarkService replacement on one
 * free loopback port and the plugin's waiter HTTP endpoint on another. The tests cover check-in by
 * card or QR, check-out, reporting of closed orders, offline queueing, the card cache and the
 * token. The replacement starts in the constructor. The plugin is created and loaded only in
 * Start, so each test can choose the password and the card refresh interval written into the
 * rewritten config. Down and Up stop the replacement and restart it on the same port to take the
 * server away and bring it back. Host actions are followed by Idle, which waits up to 120 s, so
 * assertions see the plugin's effects.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using FrontHost;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace SymeVo.QualityMark.Tests
{
    /// <summary>
    /// The plugin on the main terminal, started as FrontHost does, with the Quality Mark server's
    /// replacement on loopback; the test plays the cashier, the guest's card/QR and the waiter app.
    /// </summary>
    public sealed class QualityMarkTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        /// <summary>
        /// The discount type AssertCheckedIn looks for on a checked-in order.
        /// </summary>
        private static readonly Guid Discount10 = Guid.Parse("5e2d0000-0000-4000-8000-000000000801");

        /// <summary>
        /// The exact message recorded when the plugin loses the server. The queue test uses its
        /// position in the message list.
        /// </summary>
        private const string Offline = "error: QualityMark: Перешел в Offline-режим, данные по транзакциям будут доступны после восстановления связи с сервером. (Quality Mark)";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "qm-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly QualityMarkService _qm = new QualityMarkService();
        /// <summary>
        /// Both ports are fixed in the constructor and written into the config by Start.
        /// </summary>
        private readonly int _qmPort = RemoteServiceHost.FreePort(), _waiterPort = RemoteServiceHost.FreePort();
        /// <summary>
        /// Not readonly because Down clears it and Up replaces it; Dispose uses the
        /// null-conditional call for that reason.
        /// </summary>
        private RemoteServiceHost _server;
        /// <summary>
        /// Created only in Start.
        /// </summary>
        private PluginHost _host;
        private readonly HttpClient _http = new HttpClient();

        public QualityMarkTests()
        {
            _state.Output = TextWriter.Null;
            _server = new RemoteServiceHost(_qm, _qmPort);
        }

        public void Dispose()
        {
            _host?.Dispose();
            _server?.Dispose();
            // DirectoryNotFoundException derives from IOException, so a directory that was never
            // created is ignored here too.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// The defaults match the config template. A test passes another password or a shorter card
        /// refresh interval.
        /// </summary>
        private void Start(string password = "qm-pass", string cardsRefresh = "00:10:00")
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SymeVo.QualityMark.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            // Replaces every occurrence of the two template port numbers, the password value and
            // the refresh interval "00:10:00".
            File.WriteAllText(config, File.ReadAllText(plugin + ".config")
                .Replace("18410", _qmPort.ToString()).Replace("18411", _waiterPort.ToString())
                .Replace("<value>qm-pass</value>", $"<value>{password}</value>").Replace("00:10:00", cardsRefresh));
            _host = new PluginHost(_state, _dir);
            _host.Load(plugin, config);
            Idle();
        }

        private void Idle() => Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(120)));

        private void Down() { _server.Dispose(); _server = null; }
        private void Up() => _server = new RemoteServiceHost(_qm, _qmPort);

        /// <summary>
        /// Submits as the first user and waits idle before returning.
        /// </summary>
        private void Submit(params EditCommand[] commands)
        {
            _state.Submit(_state.Data.Users[0].Id, commands.ToList());
            Idle();
        }

        private Guid NewOrder()
        {
            var id = Guid.NewGuid();
            // One order with two Burgers, in a single submission.
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = id },
                new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 2 });
            return id;
        }

        /// <summary>
        /// Shows the order first so the swipe applies to it. The result is whether the host treats
        /// the swipe as handled.
        /// </summary>
        private bool Swipe(Guid order, string track)
        {
            _state.ShowOrder(order);
            var handled = _state.SwipeCard(track);
            Idle();
            return handled;
        }

        /// <summary>
        /// A QR value is the card number, a dot and a Unix time in seconds. With ageSeconds 600 the
        /// time is 10 minutes old, which the tests expect to be refused as expired.
        /// </summary>
        private static string Qr(string card, int ageSeconds = 0) => card + "." + (DateTimeOffset.UtcNow.ToUnixTimeSeconds() - ageSeconds);

        /// <summary>
        /// Counts requests to one path under a lock on the replacement object, the same lock the
        /// card cache test takes while it edits Cards.
        /// </summary>
        private int Calls(string path) { lock (_qm) return _qm.Received.Count(r => r.Path == path); }

        private Order Order(Guid id) => _state.TryGetOrder(id);

        /// <summary>
        /// Polls every 250 ms for seconds times 4 tries. It returns the final result instead of
        /// asserting, so callers assert on it.
        /// </summary>
        private static bool Until(Func<bool> done, int seconds)
        {
            for (var i = 0; i < seconds * 4 && !done(); i++) Thread.Sleep(250);
            return done();
        }

        /// <summary>
        /// Calls the waiter endpoint under /qm/, blocks for the reply, waits idle and parses the
        /// reply as JSON. Ping, which answers 204 with no body, goes through _http directly
        /// instead.
        /// </summary>
        private JObject Waiter(HttpMethod method, string path, string body = null)
        {
            var request = new HttpRequestMessage(method, $"http://127.0.0.1:{_waiterPort}/qm/{path}");
            if (body != null) request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            var text = _http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            Idle();
            return JObject.Parse(text);
        }

        /// <summary>
        /// A checked-in order has one client with the card number, the discount when expected, and
        /// the card number in the "Quality Mark" external data. Its "Quality MarkClient" data holds
        /// the client's id.
        /// </summary>
        private void AssertCheckedIn(Guid id, string card, bool discount)
        {
            var order = Order(id);
            Assert.Equal(card, order.ClientList.Single().CardNumber);
            Assert.Equal(discount, order.DiscountList.Any(d => d.DiscountTypeInfo.Id == Discount10));
            Assert.Equal(card, (string)JObject.Parse(order.TryGetExternalData("Quality Mark"))["number"]);
            Assert.Equal(order.ClientList[0].Id.ToString(), order.TryGetExternalData("Quality MarkClient"));
        }

        /// <summary>
        /// Check-out removes the discounts and both external data entries; the client stays only
        /// when guestStays is true.
        /// </summary>
        private void AssertCheckedOut(Guid id, bool guestStays = false)
        {
            var order = Order(id);
            Assert.Equal(guestStays, order.ClientList.Any());
            Assert.Empty(order.DiscountList);
            Assert.Null(order.TryGetExternalData("Quality Mark"));
            Assert.Null(order.TryGetExternalData("Quality MarkClient"));
        }

        [Fact]
        public void CardSwipe_ChecksTheGuestInWithTheLevelsDiscount()
        {
            Start();
            var order = NewOrder();
            Assert.True(Swipe(order, "100100"));
            AssertCheckedIn(order, "100100", discount: true);
            // Two Burgers at 350 make 700; the 10% discount brings that to 630.
            Assert.Equal(630m, Order(order).ResultSum);
            // The notification names order 1, the first order this host state has created.
            Assert.Contains("notification: Гость QM Ivan Petrov успешно привязан к заказу 1 (Quality Mark)", _state.Messages);
        }

        [Fact]
        public void CardSwipeRules_UnmappedPercentQrAgeUnknownCardAndNoDiscount()
        {
            Start();
            var unmapped = NewOrder();
            // Card 100300 carries a 15% discount that has no mapping. The swipe is not handled, an
            // error is recorded and no discount is added.
            Assert.False(Swipe(unmapped, Qr("100300")));
            Assert.Contains("error: Ошибка на моменте чекина: Discount(15%) configured incorrectly. (Quality Mark)", _state.Messages);
            Assert.Empty(Order(unmapped).DiscountList);
            var order = NewOrder();
            // An expired QR is still handled as a swipe, but only raises the expiry popup.
            Assert.True(Swipe(order, Qr("100100", ageSeconds: 600)));
            Assert.Contains("popup: Срок жизни QR истек, обновите QR! (error)", _state.Messages);
            // An unknown card is not handled and attaches no client.
            Assert.False(Swipe(order, "999999"));
            Assert.Empty(Order(order).ClientList);
            // Card 100200 checks in without a discount.
            Assert.True(Swipe(order, Qr("100200")));
            AssertCheckedIn(order, "100200", discount: false);
        }

        [Fact]
        public void WaiterApp_PingLoyaltyCheckinAndCheckout()
        {
            Start();
            var order = NewOrder();
            Assert.Equal(HttpStatusCode.NoContent, _http.GetAsync($"http://127.0.0.1:{_waiterPort}/qm/ping").Result.StatusCode);
            // Before check-in the order has no wallets.
            Assert.Equal("[]", Waiter(HttpMethod.Get, $"orders/{order}/orders")["UserWallets"].ToString());

            // Check-in takes the QR in Value along with the waiter's PIN.
            var expired = Waiter(HttpMethod.Post, $"orders/{order}/checkin", $"{{\"Value\":\"{Qr("100100", 600)}\",\"WaiterPin\":\"1111\"}}");
            Assert.Equal("Срок жизни QR истек, обновите QR!", (string)expired["WaiterMessage"]);
            var checkin = Waiter(HttpMethod.Post, $"orders/{order}/checkin", $"{{\"Value\":\"{Qr("100100")}\",\"WaiterPin\":\"1111\"}}");
            Assert.Equal("Гость Ivan Petrov успешно привязан к заказу, назначена скидка 10%", (string)checkin["WaiterMessage"]);
            // The reply's client is the one now attached to the order.
            Assert.Equal(Order(order).ClientList.Single().Id, (Guid)checkin["Client"]["Id"]);
            AssertCheckedIn(order, "100100", discount: true);

            // The DELETE call on the same path checks the guest out and clears the discount and
            // card data.
            Assert.Equal("Гость удален из заказа", (string)Waiter(HttpMethod.Delete, $"orders/{order}/checkin")["WaiterMessage"]);
            AssertCheckedOut(order);
        }

        [Fact]
        public void GuestRemovedByHand_TakesTheDiscountAndCardDataOff()
        {
            Start();
            var order = NewOrder();
            Assert.True(Swipe(order, "100100"));
            // Removing the client by an ordinary edit command must also take off the discount and
            // card data.
            Submit(new EditCommand { Kind = "RemoveClient", OrderId = order, RefId = Order(order).ClientList[0].Id });
            AssertCheckedOut(order);
        }

        [Fact]
        public void ClosedOrder_IsReportedWithItsCartOnce()
        {
            Start();
            var order = NewOrder();
            Assert.True(Swipe(order, "100100"));
            Submit(new EditCommand { Kind = "Close", OrderId = order });
            var sent = _qm.Operations[order.ToString()];
            // The replacement stores operations by order id. The report carries the card and sale
            // point ids and a cart line for the two Burgers at 350 each, total 700.
            Assert.Equal(1001, (int)sent["card_id"]);
            Assert.Equal(7, (int)sent["sale_point_id"]);
            Assert.True(JToken.DeepEquals(JObject.Parse("{title:'Burger',comment:'',total:700.0,price:350.0,quantity:2}"), sent["order"]["cart"].Single()));
            Assert.Equal(6700m, _qm.Cards[1001].Spent);
            // Exactly one call to /operations shows the order was reported once.
            Assert.Equal(1, Calls("/operations"));
        }

        [Fact]
        public void ServerDown_ClosedOrdersAreQueued_StornoDropsOne_TheRestIsResentWhenOnline()
        {
            Start();
            var kept = NewOrder();
            var storned = NewOrder();
            Assert.True(Swipe(kept, "100100"));
            Assert.True(Swipe(storned, "100200"));
            Down();
            // Both orders are closed while the server is down, which puts the plugin into offline
            // mode.
            Submit(new EditCommand { Kind = "Close", OrderId = kept }, new EditCommand { Kind = "Close", OrderId = storned });
            Assert.Contains(Offline, _state.Messages);
            // One of the queued orders is storned before the server returns.
            _state.StornoOrder(_state.Data.Users[0].Id, storned);
            Idle();
            Up();
            // Waits up to 200 s for the notification that all transactions were uploaded.
            Assert.True(Until(() => _state.Messages.Contains("notification: QualityMark: Все транзакции выгружены. (Quality Mark)"), 200));
            // The last online notification must come after the first offline message.
            Assert.True(_state.Messages.LastIndexOf("notification: QualityMark: Online-режим (Quality Mark)") > _state.Messages.IndexOf(Offline));
            Assert.True(_qm.Operations.ContainsKey(kept.ToString()));
            // Only the order that was not storned reaches the server.
            Assert.False(_qm.Operations.ContainsKey(storned.ToString()));
        }

        [Fact]
        public void CardCache_RefreshedFromTheServer_ChecksInWhileOffline()
        {
            // A two-second refresh makes the plugin fetch /cards repeatedly. The test waits for a
            // first fetch, adds card 1004, and waits for a later fetch so the cache includes it.
            Start(cardsRefresh: "00:00:02");
            Assert.True(Until(() => Calls("/cards") > 0, 10));
            lock (_qm) _qm.Cards[1004] = new QualityMarkService.Card { Id = 1004, Number = "100400", FullName = "Maria Orlova", Spent = 5000 };
            var refreshes = Calls("/cards");
            Assert.True(Until(() => Calls("/cards") > refreshes, 10));
            var order = NewOrder();
            Down();
            // With the server down, the check-in succeeds from the cache and a warning says so.
            Assert.True(Swipe(order, "100400"));
            Assert.Contains("warning: Гость в CardsCache успешно найден. (Quality Mark)", _state.Messages);
            AssertCheckedIn(order, "100400", discount: true);
        }

        [Fact]
        public void Token_GotForUserAndPasswordAndSentWithEachCall_RenewedWhenTheSessionOpens()
        {
            Start();
            Assert.True(Swipe(NewOrder(), "100100"));
            _state.OpenCafeSession(_state.Data.Users[0].Id);
            Idle();
            // One token at start and a second when the cafe session opens gives two /token calls.
            Assert.Equal(2, Calls("/token"));
            // Every request other than /token carries the Token header.
            Assert.All(_qm.Received.Where(r => r.Path != "/token"), r => Assert.True(r.Headers.ContainsKey("Token")));
        }

        [Fact]
        public void WrongPassword_GetsNoToken_AndCheckinIsRefused()
        {
            Start(password: "wrong");
            var order = NewOrder();
            // With a wrong password no token is obtained, the check-in fails with a token error
            // and no client is attached.
            Assert.False(Swipe(order, Qr("100100")));
            Assert.Contains("error: Ошибка на моменте чекина: Token is missing or invalid (Quality Mark)", _state.Messages);
            Assert.Empty(Order(order).ClientList);
        }
    }
}
