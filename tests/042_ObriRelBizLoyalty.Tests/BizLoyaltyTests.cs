/*
 * Runs the BizLoyalty plugin through PluginHost against IikoCloudService served by
 * RemoteServiceHost. A LoyaltyLink listener is added to the host, so closed orders of guests are
 * also reported to the same service. The constructor resets the static IikoLoyaltyStore first and
 * takes its only guest, whose Balance the tests watch; the host state is loaded after that reset.
 * Start rewrites the service address in the config and can replace the card payment type id to
 * test start-up validation. CustomData reads the plugin's customdata.json to see the snapshot it
 * keeps per order. Until and Said poll for up to 30 s, because crediting and cleanup happen later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FrontHost;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace ObriRel.BizLoyalty.Tests
{
    /// <summary>
    /// The plugin as FrontHost starts it, against the loyalty replacement (cloud and local POS API in one
    /// service); the host reports closed orders of guests to it (LoyaltyLink), which credits 10 %.
    /// </summary>
    public sealed class BizLoyaltyTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cash = Guid.Parse("5e2d0000-0000-4000-8000-000000000601");
        private static readonly Guid Card = Guid.Parse("5e2d0000-0000-4000-8000-000000000602");

        /// <summary>
        /// A new replacement service per test instance, used both by the plugin and by LoyaltyLink.
        /// </summary>
        private readonly RemoteServiceHost _loyalty = new RemoteServiceHost(new IikoCloudService());
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "biz-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state;
        private readonly PluginHost _host;
        private readonly Guid _user;
        private readonly Guid _orderId = Guid.NewGuid();
        private readonly IikoLoyaltyStore.Guest _ivan;

        public BizLoyaltyTests()
        {
            // The store is static, so it is reset before the guest is taken; balance changes from
            // an earlier test do not carry over.
            IikoLoyaltyStore.Reset();
            _ivan = IikoLoyaltyStore.Guests.Single();
            _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
            _state.Output = TextWriter.Null;
            // Gives the host a listener that reports closed guest orders to the service.
            _state.AddListener(new LoyaltyLink(_loyalty.BaseUrl));
            _user = _state.Data.Users[0].Id;
            _host = new PluginHost(_state, _dir);
        }

        public void Dispose()
        {
            _host.Dispose();
            _loyalty.Dispose();
            Directory.Delete(_dir, true);
        }

        private void Start(string paymentId = null)
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.BizLoyalty.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            // The template's address has no trailing slash, so the slash at the end of BaseUrl is
            // trimmed.
            var text = File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:9024", _loyalty.BaseUrl.TrimEnd('/'));
            // With a paymentId, every occurrence of the card payment type's id in the config is
            // replaced by it.
            File.WriteAllText(config, paymentId == null ? text : text.Replace(Card.ToString(), paymentId));
            _host.Load(plugin, config);
        }

        private void Submit(params EditCommand[] commands)
        {
            _state.Submit(_user, commands.ToList());
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        /// <summary>An order of 700 with Ivan (500 on his wallet) attached.</summary>
        private void OrderWithIvan()
        {
            // The client is linked to the store's guest by IikoBizId and by its main phone.
            var client = _state.SaveClient(new Client { Id = Guid.NewGuid(), Name = "Ivan", IikoBizId = _ivan.Id, PhoneList = { new Phone { Value = _ivan.Phone, IsMain = true } } });
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = _orderId });
            Submit(new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 2 });
            Submit(new EditCommand { Kind = "AddClient", OrderId = _orderId, RefId = client.Id });
        }

        private void Pay(Guid paymentType)
        {
            // Two Burgers make 700, so one payment of 700 pays the order in full.
            _state.AddPayment(_user, _orderId, paymentType, 700);
            _state.PayOrder(_user, _orderId, false);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        private string CustomData(string key)
        {
            // Returns null while the plugin has written no customdata.json. SingleOrDefault throws
            // if more than one is found.
            var file = Directory.GetFiles(Path.Combine(_dir, "data"), "customdata.json", SearchOption.AllDirectories).SingleOrDefault();
            if (file == null) return null;
            var all = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
            return all.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>The plugin credits and cleans up on its own tasks, seconds later.</summary>
        private static bool Until(Func<bool> done)
        {
            // 300 tries at 100 ms, about 30 s; the final result is returned.
            for (var i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        /// <summary>
        /// Reads a copy of the messages on each try.
        /// </summary>
        private bool Said(string text) => Until(() => _state.Messages.ToList().Any(m => m.Contains(text)));

        [Fact]
        public void GuestSnapshot_RefreshedAtPayment_DoubleCashbackOnClose_TakenBackOnStorno()
        {
            Start();
            OrderWithIvan();
            // Attaching Ivan stores a snapshot for the order, keyed by its id, holding the balance
            // of 500 before any top-up.
            Assert.Contains("\"BalanceBeforeTopUp\":500", CustomData(_orderId.ToString()));
            Assert.True(Said("Гостю +79990000001 доступно двойное начисление"));

            // Opening the payment screen refreshes the snapshot and shows a popup.
            _state.ShowPaymentScreen(_orderId);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.True(Said("popup"));

            Pay(Card);
            // 70 credited by the loyalty system for the order, 70 more by the plugin.
            Assert.True(Until(() => _ivan.Balance == 640m));
            Assert.True(Said("Двойной кешбэк успешно начислен"));

            _state.StornoOrder(_user, _orderId);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // After the storno the balance is back to 570, and the order's snapshot is removed.
            Assert.True(Until(() => _ivan.Balance == 570m && CustomData(_orderId.ToString()) == null));
        }

        [Fact]
        public void OrderPaidWithAnotherTypeEarnsNoDoubleCashback_AndDeletionClearsTheSnapshot()
        {
            Start();
            OrderWithIvan();
            Pay(Cash);
            // Paying in cash gets a message instead of the second credit, leaving 500 + 70 = 570
            // from the loyalty system alone.
            Assert.True(Said("не был полностью оплачен"));
            Assert.Equal(570m, _ivan.Balance);

            var second = Guid.NewGuid();
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = second });
            // The client saved by OrderWithIvan is attached to an empty order; a snapshot is still
            // stored for it.
            Submit(new EditCommand { Kind = "AddClient", OrderId = second, RefId = _state.GetClients().Single().Id });
            Assert.NotNull(CustomData(second.ToString()));
            _state.DeleteOrder(_user, second);
            // Deleting that order removes its snapshot.
            Assert.True(Until(() => CustomData(second.ToString()) == null));
        }

        [Fact]
        public void UnknownPaymentTypeStopsThePlugin()
        {
            // A random payment type id is not known to the host, so the plugin reports it and does
            // not start.
            Start(Guid.NewGuid().ToString());
            Assert.True(Said("Неверный id типа оплаты"));
            Assert.True(Said("Не удалось запустить плагин BizLoyalty"));
        }
    }
}
