using System;
using System.IO;
using System.Linq;
using FrontHost;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Host;
using Resto.Front.Api.UI;
using Xunit;

namespace FrontHost.Tests
{
    /// <summary>A plugin of this test assembly, started by PluginHost in a domain of its own.</summary>
    public sealed class TestPlugin : IFrontPlugin
    {
        public static readonly Guid SettingsId = Guid.Parse("5e2d0000-0000-4000-8000-00000000f001");
        private readonly IDisposable[] _subscriptions;

        public TestPlugin()
        {
            var os = PluginContext.Operations;
            _subscriptions = new[]
            {
                os.RegisterPaymentSystem(new Processor()),
                os.AddButtonToOrderEditScreen("Add water", x =>
                    x.os.AddOrderProductItem(1, x.os.GetActiveProducts().First(p => p.Name == "Water 0.5"), x.order, x.order.Guests[0], null, x.os.GetCredentials())),
                os.AddButtonToPluginsMenu("Settings", x =>
                {
                    var value = ((TextBox)PluginContext.Integration.ObriRelSettings(SettingsId).GetSettings().Single()).Value;
                    PluginContext.Integration.UpdatePluginSettings(new[] { new PluginSettings(SettingsId, settingsList: new[] { new TextBox("Answer", value + " read") }) });
                }),
            };
        }

        public void Dispose() { foreach (var s in _subscriptions) s.Dispose(); }

        private class Processor : IPaymentProcessor
        {
            public string PaymentSystemKey => "Premium Bonus Kiosk";
            public string PaymentSystemName => "test";
            private static void Tell(string call, decimal sum) => PluginContext.Operations.AddNotificationMessage($"{call} {sum:0} in {AppDomain.CurrentDomain.FriendlyName}", "test");
            public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }
            public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) => Tell("added", paymentItem.Sum);
            public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context) => false;
            public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
            {
                context.SetRollbackData("rollback " + transactionId);
                Tell("paid", sum);
            }
            public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) => throw new NotSupportedException();
            public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
            {
                Assert.Equal("rollback " + transactionId, ((PaymentDataContext)context).RollbackData);
                Tell("returned", sum);
            }
            public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager) { }
            public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context) { }
            public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context) { }
        }
    }

    public sealed class HostTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Bonus = Guid.Parse("5e2d0000-0000-4000-8000-000000000603");
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fh-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly PluginHost _host;
        private readonly Guid _user, _orderId = Guid.NewGuid();

        public HostTests()
        {
            _state.Output = TextWriter.Null;
            _state.PluginSettingsPath = Path.Combine(_dir, "pluginsettings.json");
            _user = _state.Data.Users[0].Id;
            _host = new PluginHost(_state, _dir);
            _host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FrontHost.Tests.dll"));
            _state.Submit(_user, new[]
            {
                new EditCommand { Kind = "CreateOrder", ItemId = _orderId },
                new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 1 },
            }.ToList());
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_dir, true);
        }

        private Order Order => _state.TryGetOrder(_orderId);
        private ButtonInfo Button(string caption) => _state.GetButtons().Single(b => b.Caption == caption);

        [Fact]
        public void PaymentOfAPluginsType_IsPaidAndReturnedByItsProcessor_InThePluginsDomain()
        {
            _state.AddPayment(_user, _orderId, Bonus, 350);
            _state.PayOrder(_user, _orderId, false);
            Assert.Equal(OrderStatus.Closed, Order.Status);
            Assert.Equal(PaymentStatus.Paid, Order.PaymentList.Single().Status);
            _state.StornoOrder(_user, _orderId);
            Assert.Equal(new[] { "added 350", "paid 350", "returned 350" }.Select(m => $"notification: {m} in FrontHost.Tests (test)"), _state.Messages.Where(m => m.StartsWith("notification:")));
        }

        [Fact]
        public void PayOrder_RefusesPaymentsThatDoNotCoverTheOrder()
        {
            _state.AddPayment(_user, _orderId, Bonus, 100);
            Assert.Throws<Resto.Front.Api.Exceptions.ConstraintViolationException>(() => _state.PayOrder(_user, _orderId, false));
            Assert.Equal(OrderStatus.New, Order.Status);
        }

        [Fact]
        public void OrderEditScreenButton_IsPressedOnTheOrderOnScreen()
        {
            Assert.Throws<InvalidOperationException>(() => _state.PressButton(Button("Add water").Id));
            _state.ShowOrder(_orderId);
            _state.PressButton(Button("Add water").Id);
            Assert.Equal(new[] { "Burger", "Water 0.5" }, Order.ItemList.Select(i => i.Product.Name));
        }

        [Fact]
        public void SettingsRecord_WrittenByTheBackOffice_IsReadByThePlugin_AndItsAnswerReadBack()
        {
            PluginSettingsStore.Update(_state.PluginSettingsPath, new[] { new PluginSettingsRecord { Id = TestPlugin.SettingsId, Name = "test",
                Settings = { new PluginSettingRecord { Key = "Question", Type = "TextBox", Value = "42" } } } });
            _state.PressButton(Button("Settings").Id);
            var record = PluginSettingsStore.Load(_state.PluginSettingsPath).Single();
            Assert.Equal(("Answer", "42 read", 1), (record.Settings.Single().Key, record.Settings.Single().Value, record.Version));
        }
    }
}
