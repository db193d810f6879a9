/*
 * Drives a kitchen-marking plugin, loaded once into its own AppDomain by PluginFixture, against
 * KioskServer and a shared HostState. CookAtWindows lives in the plugin's domain and reaches the
 * test only through domain data slots. The test puts a '|'-joined string in "feed", Feed turns it
 * into the "inputs" queue and clears "shown", Show consumes inputs, and Read joins "shown" into
 * "seen". Each test creates an order, sends it to the kitchen, moves its items through statuses
 * and checks the order, the host's messages and the server's call log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FrontHost;
using ObriRel.SouschefMarking;
using ObriRel.SouchiefMarking.WPF.View;
using ObriRel.SouchiefMarking.WPF.ViewModel;
using ObriRel.SouschefMarking.WPF.ViewModel;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;

namespace SouschefMarkingTests
{
    /// <summary>
    /// Plays the cook at the plugin's windows (WPF does not run here): in the plugin's domain it takes
    /// the place of the window shower of the plugin's services, types the queued marks into the scan
    /// window, presses the queued dialog buttons and records the notifications.
    /// </summary>
    public sealed class CookAtWindows : IWindowsShower
    {
        /// <summary>
        /// Set by Feed before each kitchen step; Show consumes it in order.
        /// </summary>
        private static Queue<string> Inputs => (Queue<string>)AppDomain.CurrentDomain.GetData("inputs");

        public void Show(IViewModelBase viewModel)
        {
            var shown = (List<string>)AppDomain.CurrentDomain.GetData("shown");
            switch (viewModel)
            {
                case MarkingScanningWindowViewModel scan:
                    shown.Add("scan " + scan.WindowTitle);
                    // Marks are tried in order until one passes, the inputs run out or "cancel" is
                    // next. With "wrong-mark" then GoodMark, the first check fails at the server
                    // and the second makes IsMarkValid true.
                    while (!scan.IsMarkValid && Inputs.Count > 0 && Inputs.Peek() != "cancel")
                    {
                        scan.Mark = Inputs.Dequeue();
                        // Waiting for the check makes the server's answer decide IsMarkValid
                        // before the loop tests it again.
                        scan.CheckMark(null).Wait();
                    }
                    if (!scan.IsMarkValid && Inputs.Count > 0) Inputs.Dequeue(); // cancel: the window is closed unchecked
                    break;
                case IDialogResultViewModel dialog:
                    shown.Add("dialog " + dialog.WindowTitle);
                    // The next input is compared with the Yes button's title: a match sets true,
                    // anything else false, and an empty queue throws.
                    dialog.DialogResult = Inputs.Dequeue() == dialog.YesButtonTitle;
                    break;
                case INotificationViewModel note:
                    shown.Add("note " + note.Message);
                    break;
            }
        }

        /// <summary>Runs in the plugin's domain: the services get this shower.</summary>
        public static void Install()
        {
            AppDomain.CurrentDomain.SetData("shown", new List<string>());
            // The container's provider sits in a private static field, read by reflection inside
            // the plugin's domain.
            var provider = typeof(DependencyInjectionContainer).GetField("_serviceProvider", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null) as IServiceProvider;
            var assembly = typeof(DependencyInjectionContainer).Assembly;
            // Each of these three services gets a new CookAtWindows in its private _windowsShower
            // field, so their scan windows, dialogs and notifications reach Show.
            foreach (var name in new[] { "ObriRel.SouschefMarking.IMarkingProductHelper", "ObriRel.SouschefMarking.IOrderPaymentHandler", "ObriRel.SouschefMarking.WPF.Factory.IMarkingScanningViewModelFactory" })
            {
                var service = provider.GetService(assembly.GetType(name));
                service.GetType().GetField("_windowsShower", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(service, new CookAtWindows());
            }
        }

        public static void CloseClient() => DependencyInjectionContainer.GetService<ObriRel.SouschefMarking.WebSocket.IWebSocketClient>().Dispose();
        public static void Feed()
        {
            AppDomain.CurrentDomain.SetData("shown", new List<string>());
            AppDomain.CurrentDomain.SetData("inputs", new Queue<string>(((string)AppDomain.CurrentDomain.GetData("feed")).Split('|')));
        }
        /// <summary>
        /// The list is flattened to a single string, which crosses back to the test's domain as
        /// plain data.
        /// </summary>
        public static void Read() => AppDomain.CurrentDomain.SetData("seen", string.Join("|", (List<string>)AppDomain.CurrentDomain.GetData("shown")));
    }

    /// <summary>The plugin runs in its own domain, started by the front program stand-in as FrontHost does (once for the tests).</summary>
    public sealed class PluginFixture : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "ssm-" + Guid.NewGuid().ToString("N"));
        public readonly HostState State = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.Marking.json"));
        public readonly KioskServer Server;
        public readonly PluginHost Host;
        public readonly LoadedPlugin Plugin;

        public PluginFixture()
        {
            State.Output = TextWriter.Null;
            Server = new KioskServer(State);
            Directory.CreateDirectory(Dir);
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.SouschefMarking.dll");
            var config = Path.Combine(Dir, "plugin.config");
            // The plugin gets a copy of its config with the kiosk address moved to this server's
            // port, written under Dir.
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("ws://127.0.0.1:8001/", $"ws://127.0.0.1:{Server.Port}/"));
            Host = new PluginHost(State, Dir);
            Plugin = Host.Load(plugin, config);
            // DoCallBack runs the static Install inside the plugin's domain, where its services
            // live.
            Plugin.Domain.DoCallBack(CookAtWindows.Install);
            State.ShowOrder(null); // the cook's screen: no order on it
        }

        public void Dispose()
        {
            // the plugin leaves its socket client open on Dispose: it is closed before the domain goes
            Plugin.Domain.DoCallBack(CookAtWindows.CloseClient);
            Server.Dispose();
            Host.Dispose();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// IClassFixture shares one PluginFixture, with its plugin, state and server, across every test
    /// here. xUnit still builds a new instance of this class per test, so the constructor runs
    /// before each test.
    /// </summary>
    public sealed class SouschefMarkingTests : IClassFixture<PluginFixture>
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        private const string GoodMark = "0104600000000037215abcdef\u001d93dGVz";

        private readonly HostState _state;
        private readonly KioskServer _server;
        private readonly LoadedPlugin _plugin;
        private Guid _orderId;

        public SouschefMarkingTests(PluginFixture fixture)
        {
            _state = fixture.State;
            _server = fixture.Server;
            _plugin = fixture.Plugin;
            _server.ValidMarks.Add(GoodMark);
            // Each test first waits up to 30 s for the plugin to have authorized with the server.
            Assert.True(WaitFor(() => _server.Calls.Any(c => c.StartsWith("AuthorizeExternalClient"))));
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Polls every 100 ms, seconds * 10 times at most, then returns one last check of the
            // condition.
            for (var i = 0; i < seconds * 10 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        private Order Order => _state.TryGetOrder(_orderId);

        /// <summary>An order of the products at table 1, sent to the kitchen; paid in cash when asked.</summary>
        private void NewKitchenOrder(bool withPayment, params Guid[] products)
        {
            _orderId = Guid.NewGuid();
            // One CreateOrder command, then one AddProduct of amount 1 per product, all submitted
            // as the host's first user.
            var commands = new List<EditCommand> { new EditCommand { Kind = "CreateOrder", ItemId = _orderId } };
            commands.AddRange(products.Select(p => new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = Guid.NewGuid(), ProductId = p, Amount = 1 }));
            _state.Submit(_state.Data.Users[0].Id, commands);
            // With payment, the whole ResultSum is added in the first payment type, so a later pay
            // can close the order.
            if (withPayment) _state.AddPayment(_state.Data.Users[0].Id, _orderId, _state.Data.PaymentTypes[0].Id, Order.ResultSum);
            // The service cheque sends the order to the kitchen; WaitIdle holds until the host has
            // handled what followed.
            _state.PrintServiceCheque(_state.Data.Users[0].Id, _orderId);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        /// <summary>The kitchen moves the items; the cook answers the windows with the inputs; returns what was shown.</summary>
        private string Kitchen(KitchenOrderItemProcessingStatus status, params string[] inputs)
        {
            _plugin.Domain.SetData("feed", string.Join("|", inputs));
            _plugin.Domain.DoCallBack(CookAtWindows.Feed);
            _state.SetKitchenStatus(_orderId, null, status);
            // WaitIdle, up to 60 s, lets the plugin finish reacting to the status change, its
            // windows included, before Read collects what was shown.
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(60)));
            _plugin.Domain.DoCallBack(CookAtWindows.Read);
            return (string)_plugin.Domain.GetData("seen");
        }

        [Fact]
        public void PaysKitchenOrderWithoutMarkedItemsOnceCooked()
        {
            NewKitchenOrder(true, Burger);
            Kitchen(KitchenOrderItemProcessingStatus.Processing1);
            // A Processing1 step leaves an unmarked order unpaid; Served then pays and closes it.
            Assert.Equal(OrderStatus.New, Order.Status);

            Kitchen(KitchenOrderItemProcessingStatus.Served);
            Assert.Equal(OrderStatus.Closed, Order.Status);
            Assert.Contains(_state.Messages, m => m.Contains($"Заказ успешно оплачен №{Order.Number}"));
            // the dishes go back to the set status after the payment
            Assert.All(_state.TryGetKitchenOrderByOrder(_orderId).ItemList, i => Assert.Equal(KitchenOrderItemProcessingStatus.Processed, i.ProcessingStatus));
            // The payment went through the server's PayOrder, logged with this order's id.
            Assert.Contains(_server.Calls, c => c.StartsWith("PayOrder") && c.Contains(_orderId.ToString()));
        }

        [Fact]
        public void ShowsErrorWhenThePaymentIsRefused()
        {
            NewKitchenOrder(false, Burger); // no payment: the kiosk side can't pay it
            // Processed is enough here for the plugin to ask for payment. Since the kiosk side
            // cannot pay this order, an error message follows and the order stays New.
            Kitchen(KitchenOrderItemProcessingStatus.Processed);
            Assert.Equal(OrderStatus.New, Order.Status);
            Assert.Contains(_state.Messages, m => m.Contains($"Ошибка при отправке запроса на оплату заказа №{Order.Number}"));
        }

        [Fact]
        public void AsksForMarkChecksItAndWritesItOnTheItem()
        {
            NewKitchenOrder(true, Burger, Cola);
            var seen = Kitchen(KitchenOrderItemProcessingStatus.Processed, "wrong-mark", GoodMark);
            Assert.Contains("scan Заказ", seen);
            Assert.Contains("note Марка не прошла проверку", seen);
            Assert.Equal(GoodMark, Order.ItemList.Single(i => i.ProductInfo.Id == Cola).MarkingCode);
            Assert.Null(Order.ItemList.Single(i => i.ProductInfo.Id == Burger).MarkingCode);
            // The check reached the server with Cola's id and an item price of 120, and a
            // Processed order with a marked item stays unpaid.
            Assert.Contains(_server.Calls, c => c.StartsWith("CheckMark") && c.Contains(Cola.ToString()) && c.Contains("\"itemPrice\":120"));
            Assert.Equal(OrderStatus.New, Order.Status);
        }

        [Fact]
        public void CancelledScanLeavesItemUnmarkedUntilAskedAgain()
        {
            NewKitchenOrder(true, Cola);
            // With only "cancel" queued, the scan loop never runs and the cancel is consumed, so
            // the window closes unchecked.
            Kitchen(KitchenOrderItemProcessingStatus.Processed, "cancel");
            Assert.Null(Order.ItemList.Single().MarkingCode);
            // going back and forward again asks anew
            Kitchen(KitchenOrderItemProcessingStatus.Processing1);
            Assert.Contains("scan", Kitchen(KitchenOrderItemProcessingStatus.Processed, GoodMark));
            Assert.Equal(GoodMark, Order.ItemList.Single().MarkingCode);
        }

        [Fact]
        public void PaysMarkedOrderOrAsksToRemark()
        {
            NewKitchenOrder(true, Cola);
            Kitchen(KitchenOrderItemProcessingStatus.Processed, GoodMark);
            // A Served order with marked items first shows a dialog; answering with the re-mark
            // title shows a note and leaves the order New.
            var seen = Kitchen(KitchenOrderItemProcessingStatus.Served, "ПЕРЕМАРКИРОВАТЬ");
            Assert.Contains("dialog Заказ содержащий маркированные позиции готов", seen);
            Assert.Contains("note Для перемаркировки", seen);
            Assert.Equal(OrderStatus.New, Order.Status);

            Thread.Sleep(2100); // a re-mark choice holds the order for 2 s
            // After the hold, the pay title closes the order and its kitchen items end Processed.
            Kitchen(KitchenOrderItemProcessingStatus.Served, "ОПЛАТИТЬ");
            Assert.Equal(OrderStatus.Closed, Order.Status);
            Assert.All(_state.TryGetKitchenOrderByOrder(_orderId).ItemList, i => Assert.Equal(KitchenOrderItemProcessingStatus.Processed, i.ProcessingStatus));
        }

        [Fact]
        public void AuthorizesAndAuthorizesAgainAfterLostConnection()
        {
            Assert.Contains(_server.Calls, c => c.StartsWith("AuthorizeExternalClient") && c.Contains("\"pluginName\":\"SouchefMarkingPlugin\""));
            Assert.Contains(_state.Messages, m => m.Contains("Подключение к серверу успешно!"));
            var authorizations = _server.Calls.Count(c => c.StartsWith("AuthorizeExternalClient"));
            // After the drop, the test waits up to 40 s for the lost-connection message and then
            // for exactly one more authorization than counted before.
            _server.DropConnections();
            Assert.True(WaitFor(() => _state.Messages.Any(m => m.Contains("Потеряно соединение с сервером!")), 40));
            Assert.True(WaitFor(() => _server.Calls.Count(c => c.StartsWith("AuthorizeExternalClient")) == authorizations + 1, 40));
        }
    }
}
