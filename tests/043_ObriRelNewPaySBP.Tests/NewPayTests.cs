using System;
using System.Drawing;
using System.IO;
using System.Linq;
using FrontHost;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using RemoteServices;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Host;
using Xunit;

namespace ObriRel.NewPaySBP.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin (010's BrirariaSender); NewPay is the TLS replacement, in-process.
    /// </summary>
    public sealed class NewPayTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        private static readonly Guid SbpType = Guid.Parse("5e2d0000-0000-4000-8000-000000000612");
        private const string Key = "SPB NewPay";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "np-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly NewPaySbpService _bank = new NewPaySbpService();
        private readonly TlsRemoteServiceHost _server;
        private readonly PluginHost _host;
        private readonly Guid _user;

        public NewPayTests()
        {
            _state.Output = TextWriter.Null;
            if (!_state.Data.PaymentTypes.Any(t => t.Id == SbpType))
                _state.Data.PaymentTypes.Add(new PaymentType { Id = SbpType, Name = "SBP NewPay", Kind = PaymentTypeKind.Card, PaymentSystemKey = Key });
            _user = _state.Data.Users[0].Id;
            _server = new TlsRemoteServiceHost(_bank);
            _host = new PluginHost(_state, _dir);
            new PluginDomain().Attach(_state, "kiosk", Path.Combine(_dir, "kiosk"), Path.Combine(_dir, "kiosk-config"));
        }

        public void Dispose()
        {
            _host.Dispose();
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        private void Start(string apiKey = NewPaySbpService.ApiKey)
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.NewPaySBP.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            File.WriteAllText(config, File.ReadAllText(plugin + ".config")
                .Replace("https://127.0.0.1:7607/", _server.BaseUrl).Replace(NewPaySbpService.ApiKey, apiKey));
            _host.Load(plugin, config);
        }

        private Guid NewOrder(params Guid[] products)
        {
            var id = Guid.NewGuid();
            _state.Submit(_user, new[] { new EditCommand { Kind = "CreateOrder", ItemId = id } }
                .Concat(products.Select(p => new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = p, Amount = 1 })).ToList());
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            return id;
        }

        private static TResponse Kiosk<TRequest, TResponse>(string operation, TRequest request)
        {
            using (var sender = new BrirariaSender())
                return sender.CallExternalOperation<TRequest, TResponse>("NEWPAY_SBP", request, operation);
        }

        private SbpHoldAuthResponse HoldAuth(Guid order) => Kiosk<SbpHoldAuthRequest, SbpHoldAuthResponse>("holdAuth", new SbpHoldAuthRequest("", "", Key, order));
        private SbpHoldPaymentResponse HoldPayment(Guid order) => Kiosk<SbpHoldPaymentRequest, SbpHoldPaymentResponse>("holdPayment", new SbpHoldPaymentRequest("", order, 0, "", Guid.Empty, Key));

        /// <summary>Burger + Cola = 470.50: QR shown, paid in the bank's app, booked on the order.</summary>
        private Guid PaidOrder()
        {
            var order = NewOrder(Burger, Cola);
            HoldAuth(order);
            Assert.True(_bank.Pay(_bank.Operations.Keys.Single()));
            Assert.Equal(47050, HoldPayment(order).ApprovedSum);
            return order;
        }

        private decimal SbpPaid(Guid order) => _state.TryGetOrder(order).PaymentList.Where(p => p.TypeInfo.Id == SbpType).Sum(p => p.Sum);

        [Fact]
        public void HoldAuth_ShowsAQrImageOfThePaymentLinkForTheUnpaidSum()
        {
            Start();
            var response = HoldAuth(NewOrder(Burger, Cola));
            Assert.Equal(470.50m, _bank.Operations.Values.Single().Cost);
            Assert.Equal(47050, response.MaxSum);
            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(response.AdditionalInfo.Data))))
                Assert.Equal(new Size(400, 400), image.Size);
            Assert.Equal("3m", response.AdditionalInfo.Timer);
        }

        [Fact]
        public void HoldPayment_BooksThePaidCost_WithoutAQrItFails()
        {
            Start();
            Assert.Equal(470.50m, SbpPaid(PaidOrder()));
            var e = Assert.Throws<ExternalOperationException>(() => HoldPayment(NewOrder(Cola)));
            Assert.Equal("Cannot get init order data.", e.Message);
        }

        [Fact]
        public void OrderChanged_MovesThePaymentToTheNewOrder()
        {
            Start();
            var order = PaidOrder();
            var newOrder = NewOrder(Burger, Cola);
            var response = Kiosk<SbpOrderChangedRequest, SbpOrderChangedResponse>("orderChanged", new SbpOrderChangedRequest(order, newOrder, Guid.Empty, Key));
            Assert.Equal(47050, response.ApprovedSum);
            Assert.Equal(470.50m, SbpPaid(newOrder));
        }

        [Fact]
        public void CancelPayment_CancelsTheOperationAndTakesThePaymentOffTheOrder()
        {
            Start();
            var order = PaidOrder();
            Assert.Equal("OK", Kiosk<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(order, "")).Status);
            var operation = _bank.Operations.Values.Single();
            Assert.True(operation.Canceled && operation.Returned);
            Assert.Equal(0m, SbpPaid(order));
        }

        [Fact]
        public void Till_PaysWithTheQrPayment_StornoReturnsItAndDropsTheQrData()
        {
            Start();
            var order = PaidOrder();
            _state.PayOrder(_user, order, false);
            _state.StornoOrder(_user, order);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.True(_bank.Operations.Values.Single().Returned);
            Assert.Throws<ExternalOperationException>(() => HoldPayment(order));
        }

        [Fact]
        public void DeletingAPaidOrder_ReturnsThePayment()
        {
            Start();
            var order = PaidOrder();
            _state.DeleteOrder(_user, order);
            Assert.True(_bank.Operations.Values.Single().Returned);
        }

        [Fact]
        public void WrongApiKey_IsReportedToTheCashierAndTheQrRefused()
        {
            Start(apiKey: "wrong-key");
            Assert.Throws<ExternalOperationException>(() => HoldAuth(NewOrder(Cola)));
            Assert.Contains(_state.Messages, m => m.StartsWith("error: Некорректный API-Ключ"));
            Assert.Empty(_bank.Operations);
        }
    }
}
