/*
 * Loads one plugin host in the constructor against a loopback Veltetec service and a cloud loyalty
 * service. Each test builds the single order _orderId (two Burgers, 700 in total), drives it
 * through payment, reserves or delivery statuses, and then reads what VeltetecService recorded in
 * TableOrders, Banquets, Deliveries and DeliveryStatuses. Start rewrites the two base URLs and the
 * place name in the plugin's shipped config before loading it.
 */
using System;
using System.IO;
using System.Linq;
using FrontHost;
using RemoteServices;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Host;
using Xunit;

namespace SymeVo.Veltetec.Tests
{
    /// <summary>The plugin as FrontHost starts it, against the Veltetec and cloud loyalty replacements.</summary>
    public sealed class VeltetecTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cash = Guid.Parse("5e2d0000-0000-4000-8000-000000000601");
        private static readonly Guid Bonus = Guid.Parse("5e2d0000-0000-4000-8000-000000000603");

        private readonly VeltetecService _api = new VeltetecService();
        /// <summary>
        /// _server is assigned in the constructor because a field initializer cannot use the
        /// instance field _api.
        /// </summary>
        private readonly RemoteServiceHost _server, _cloud = RemoteServiceHost.Start("iikocloud");
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vt-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly PluginHost _host;
        private readonly Guid _user;
        private readonly Guid _orderId = Guid.NewGuid();

        public VeltetecTests()
        {
            _server = new RemoteServiceHost(_api);
            _state.Output = TextWriter.Null;
            _user = _state.Data.Users[0].Id;
            _host = new PluginHost(_state, _dir);
            // Created before Start writes plugin.config into it.
            Directory.CreateDirectory(_dir);
            Start("veltetec-place");
        }

        private void Start(string place)
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SymeVo.Veltetec.dll");
            var config = Path.Combine(_dir, "plugin.config");
            // Changing the place name lets a test make the Veltetec service refuse the plugin.
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:9015/", _server.BaseUrl)
                .Replace("http://127.0.0.1:9016/", _cloud.BaseUrl).Replace(">veltetec-place<", $">{place}<"));
            _host.Load(plugin, config);
        }

        public void Dispose()
        {
            _host.Dispose();
            _server.Dispose();
            _cloud.Dispose();
            Directory.Delete(_dir, true);
        }

        private void Submit(params EditCommand[] commands)
        {
            _state.Submit(_user, commands.ToList());
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// Two Burgers make 700, the total that Pay splits between bonus and cash.
        /// </summary>
        private void NewOrder() => Submit(new EditCommand { Kind = "CreateOrder", ItemId = _orderId },
            new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 2 });

        private void CloseOrder(Guid? client = null, decimal bonus = 0)
        {
            NewOrder();
            // Adds a guest with a phone. The plugin looks the guest's wallet up in the cloud
            // service, which reports a 500 balance.
            if (client != null)
                Submit(new EditCommand { Kind = "AddClient", OrderId = _orderId, RefId = client.Value,
                    ClientData = new Client { Id = client.Value, Name = "Ivan", PhoneList = { new Phone { Value = "+79990000001", IsMain = true } } } });
            Pay(bonus);
        }

        private void Pay(decimal bonus = 0)
        {
            // The bonus is added first and cash covers the rest. For example, a bonus of 100 gives
            // 600 in cash, so the payments sum to 700.
            if (bonus > 0) _state.AddPayment(_user, _orderId, Bonus, bonus);
            _state.AddPayment(_user, _orderId, Cash, 700 - bonus);
            _state.PayOrder(_user, _orderId, false);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void ClosedTableOrderIsSent_WithTheGuestsWallet()
        {
            CloseOrder(Guid.NewGuid(), 100);
            var sent = _api.TableOrders[_orderId];
            // Sum is the full 700, and the 100 paid by bonus is sent separately as BonusSum.
            Assert.Equal((700.0, 100.0), ((double)sent["Sum"], (double)sent["BonusSum"]));
            Assert.Equal("5e2d0000-0000-4000-8000-000000000502", (string)sent["OrganizationId"]);
            Assert.True((bool)sent["Customer"]["IsCustomerUseWallet"]);
            Assert.Equal(500m, (decimal)sent["Customer"]["WalletBalances"][0]["balance"]);
        }

        [Fact]
        public void OrderWithoutGuest_IsSentWithoutWallet()
        {
            CloseOrder();
            Assert.False((bool)_api.TableOrders[_orderId]["Customer"]["IsCustomerUseWallet"]);
        }

        [Fact]
        public void RefusedOrder_IsShownToTheCashier()
        {
            // Restarts the same host with another place. Veltetec answers 401, nothing is
            // recorded, and the cashier sees a message naming the service and the status.
            _host.Dispose();
            Start("another-place");
            CloseOrder();
            Assert.Empty(_api.TableOrders);
            Assert.Contains(_state.Messages, m => m.Contains("Veltetec") && m.Contains("401"));
        }

        [Fact]
        public void BanquetIsSent_WhenItsOrderIsPaid()
        {
            NewOrder();
            // A reserve on the order, once Started, is sent as a banquet keyed by the reserve id
            // when its order is paid. The phone gives it a wallet.
            var banquet = _state.CreateReserve(_orderId, "+79990000001");
            _state.SetReserveStatus(banquet.Id, ReserveStatus.Started);
            Pay();
            var sent = _api.Banquets[banquet.Id];
            Assert.Equal((700.0, true), ((double)sent["Sum"], (bool)sent["Customer"]["IsCustomerUseWallet"]));
        }

        [Fact]
        public void DeliveryStatusesAreSent()
        {
            NewOrder();
            var id = _state.MakeDelivery(_user, _orderId, "+79990000001").DeliveryId;
            Wait(_state.SetDeliveryStatus(_orderId, DeliveryStatus.New));
            _state.PrintServiceCheque(_user, _orderId);
            Wait(null);
            // Passing null sets the kitchen status for the whole order. The statuses are passed
            // one at a time, in cooking order.
            foreach (var status in new[] { KitchenOrderItemProcessingStatus.Processing1, KitchenOrderItemProcessingStatus.Processed, KitchenOrderItemProcessingStatus.Served })
            {
                _state.SetKitchenStatus(_orderId, null, status);
                Wait(null);
            }
            Wait(_state.SetDeliveryStatus(_orderId, DeliveryStatus.OnWay));
            Wait(_state.SetDeliveryStatus(_orderId, DeliveryStatus.Delivered));
            Pay();
            Wait(_state.SetDeliveryStatus(_orderId, DeliveryStatus.Closed));
            // Unconfirmed, WaitCooking, ReadyForCooking, CookingStarted, CookingCompleted (the kitchen), OnWay, Delivered, Closed
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 6, 7, 8 }, _api.DeliveryStatuses[id].Distinct());
            Assert.True((bool)_api.Deliveries[id]["Customer"]["IsCustomerUseWallet"]);
        }

        [Fact]
        public void CancelledBanquet_AndDeliveriesAfterTheSessionClosed_AreNotSent()
        {
            NewOrder();
            // The cancelled reserve is never sent. The delivery is made after the session has been
            // opened and closed, and neither it nor its status change reaches the service.
            Wait(_state.CancelReserve(_state.CreateReserve(_orderId, "+79990000001").Id, "guests did not come"));
            _state.OpenCafeSession(_user);
            _state.CloseCafeSession(_user);
            _state.MakeDelivery(_user, _orderId, "+79990000002");
            Wait(_state.SetDeliveryStatus(_orderId, DeliveryStatus.OnWay));
            Assert.Empty(_api.Banquets);
            Assert.Empty(_api.Deliveries);
        }

        /// <summary>
        /// The argument is ignored. It lets a call whose result is not needed be written inside
        /// Wait(...).
        /// </summary>
        private void Wait(object _) => Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
    }
}
