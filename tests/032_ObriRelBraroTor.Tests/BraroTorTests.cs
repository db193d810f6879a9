using System;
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

namespace ObriRel.BraroTor.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin, calling the plugin's external operations through 010's BrirariaSender; the bank is the
    /// TLS replacement, in-process.
    /// </summary>
    public sealed class BraroTorTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        private static readonly Guid SbpType = Guid.Parse("5e2d0000-0000-4000-8000-000000000611");
        private const string Key = "SPB Mirorel";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "brt-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly BraroTorBankService _bank = new BraroTorBankService();
        private readonly TlsRemoteServiceHost _server;
        private readonly PluginHost _host;
        private readonly Guid _user;

        public BraroTorTests()
        {
            _state.Output = TextWriter.Null;
            if (!_state.Data.PaymentTypes.Any(t => t.Id == SbpType))
                _state.Data.PaymentTypes.Add(new PaymentType { Id = SbpType, Name = "SBP Mirorel", Kind = PaymentTypeKind.Card, PaymentSystemKey = Key });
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

        private void Start(string baseUrl = null)
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.BraroTor.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            File.WriteAllText(config, File.ReadAllText(plugin + ".config")
                .Replace("https://127.0.0.1:7606/", baseUrl ?? _server.BaseUrl)
                .Replace("stubs/RemoteServices/certs", TlsRemoteServiceHost.CertificatesDirectory));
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
                return sender.CallExternalOperation<TRequest, TResponse>("BRAROTOR", request, operation);
        }

        private SbpHoldAuthResponse HoldAuth(Guid order) => Kiosk<SbpHoldAuthRequest, SbpHoldAuthResponse>("holdAuth", new SbpHoldAuthRequest("", "", Key, order));
        private SbpHoldPaymentResponse HoldPayment(Guid order) => Kiosk<SbpHoldPaymentRequest, SbpHoldPaymentResponse>("holdPayment", new SbpHoldPaymentRequest("", order, 0, "", Guid.Empty, Key));

        /// <summary>Burger + Cola = 470.50: QR shown, paid in the bank's app, booked on the order.</summary>
        private Guid PaidOrder()
        {
            var order = NewOrder(Burger, Cola);
            HoldAuth(order);
            Assert.True(_bank.Pay(_bank.Qrs.Keys.Single()));
            Assert.Equal(47050, HoldPayment(order).ApprovedSum);
            return order;
        }

        private decimal SbpPaid(Guid order) => _state.TryGetOrder(order).PaymentList.Where(p => p.TypeInfo.Id == SbpType).Sum(p => p.Sum);

        [Fact]
        public void HoldAuth_ShowsTheQrOfTheWholeUnpaidSumInKopecks()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            var response = HoldAuth(order);
            var qr = _bank.Qrs.Values.Single();
            Assert.Equal(47050, qr.Amount);
            Assert.Equal(47050, response.MaxSum);
            Assert.Equal(SbpType, response.PaymentTypeId);
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(qr.Payload)), response.AdditionalInfo.Data);
            Assert.Equal("10m", response.AdditionalInfo.Timer);
            Assert.Contains(qr.QrcId, _state.TryGetOrder(order).TryGetExternalData("BRAROTOR"));
        }

        [Fact]
        public void HoldPayment_WaitsForThePaidQrAndBooksTheWholeSum_ExpiredQrIsDeclined()
        {
            Start();
            var order = PaidOrder();
            Assert.Equal(470.50m, SbpPaid(order));

            var other = NewOrder(Burger);
            HoldAuth(other);
            _bank.Qrs.Values.Single(q => q.Amount == 35000).Expires = DateTime.Now.AddMinutes(-1);
            var e = Assert.Throws<ExternalOperationException>(() => HoldPayment(other));
            Assert.Equal((short)ExternalOperationErrorCode.PaymentError, e.Code);
            Assert.Equal(0m, SbpPaid(other));
        }

        [Fact]
        public void OrderChanged_MovesThePaymentAndItsQrToTheNewOrder()
        {
            Start();
            var order = PaidOrder();
            var newOrder = NewOrder(Burger, Cola);
            var response = Kiosk<SbpOrderChangedRequest, SbpOrderChangedResponse>("orderChanged", new SbpOrderChangedRequest(order, newOrder, Guid.Empty, Key));
            Assert.Equal(47050, response.ApprovedSum);
            Assert.Equal(470.50m, SbpPaid(newOrder));
            Assert.NotNull(_state.TryGetOrder(newOrder).TryGetExternalData("BRAROTOR"));
            Assert.Null(_state.TryGetOrder(order).TryGetExternalData("BRAROTOR"));
        }

        [Fact]
        public void CancelPayment_RefundsThePaidSumWithASignedRequest_OnlyOnce()
        {
            Start();
            var order = PaidOrder();
            var request = new SbpCancelPaymentRequest(order, "");
            Assert.Equal("OK", Kiosk<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", request).Status);
            var refund = _bank.Refunds.Values.Single();
            Assert.Equal(47050, refund.Amount);
            Assert.True(refund.Done);
            Assert.Throws<ExternalOperationException>(() => Kiosk<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", request));
            Assert.Single(_bank.Refunds);
        }

        [Fact]
        public void Till_PaysWithTheQrPaymentAndStornoRefundsIt_PayingWithoutQrFails()
        {
            Start();
            var order = PaidOrder();
            _state.PayOrder(_user, order, false);
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, _state.TryGetOrder(order).Status);
            _state.StornoOrder(_user, order);
            Assert.Equal(47050, _bank.Refunds.Values.Single().Amount);

            var plain = NewOrder(Cola);
            _state.AddPayment(_user, plain, SbpType, 120.50m);
            Assert.Contains("Cannot find SBP external data", Assert.ThrowsAny<Exception>(() => _state.PayOrder(_user, plain, false)).Message);
        }

        [Fact]
        public void DeletingAPaidOrder_RefundsIt()
        {
            Start();
            var order = PaidOrder();
            _state.DeleteOrder(_user, order);
            Assert.Equal(47050, _bank.Refunds.Values.Single().Amount);
        }

        [Fact]
        public void PlainHttpBankAddress_IsRefusedAndThePluginShutsDown()
        {
            Start(_server.BaseUrl.Replace("https://", "http://"));
            Assert.Contains(_state.Messages, m => m.StartsWith("error: Неверный BaseURL."));
            Assert.Contains(_state.Messages, m => m.StartsWith("host: the plugin asked to be shut down"));
        }
    }
}
