using System;
using System.IO;
using System.Linq;
using FrontHost;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Handlers;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace ObriRel.AlfaSBP.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin (010's BrirariaSender); the bank is the replacement over TLS, in-process.
    /// </summary>
    public sealed class AlfaSbpTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        private static readonly Guid AlfaType = Guid.Parse("5e2d0000-0000-4000-8000-000000000621");
        private const string Key = "Alfa BRIRARIA";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "alfa-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly AlfaSbpService _bank = new AlfaSbpService();
        private readonly TlsRemoteServiceHost _server;
        private readonly PluginHost _host;
        private readonly Guid _user;

        public AlfaSbpTests()
        {
            _state.Output = TextWriter.Null;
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

        /// <summary>The plugin's settings file (the run's, pointed at this bank and the stand-in certificates).</summary>
        private void Start(string keyAlias = AlfaSbpService.KeyAlias)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var certs = TlsRemoteServiceHost.CertificatesDirectory + "/";
            var config = Path.Combine(_dir, "config", "ObriRel.AlfaSBP");
            Directory.CreateDirectory(config);
            File.WriteAllText(Path.Combine(config, "AlfaSBPPlugin.Config.json"), File.ReadAllText(Path.Combine(bin, "AlfaSBPPlugin.Config.json"))
                .Replace("https://127.0.0.1:7621/", _server.BaseUrl).Replace("stubs/RemoteServices/certs/", certs).Replace(AlfaSbpService.KeyAlias, keyAlias));
            _host.Load(Path.Combine(bin, "ObriRel.AlfaSBP.dll"));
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
                return sender.CallExternalOperation<TRequest, TResponse>("SBP", request, operation);
        }

        private SbpHoldAuthResponse HoldAuth(Guid order) => Kiosk<SbpHoldAuthRequest, SbpHoldAuthResponse>("holdAuth", new SbpHoldAuthRequest("", "", Key, order));
        private SbpHoldPaymentResponse HoldPayment(Guid order) => Kiosk<SbpHoldPaymentRequest, SbpHoldPaymentResponse>("holdPayment", new SbpHoldPaymentRequest("", order, 0, "", Guid.Empty, Key));
        private AlfaSbpService.Qr Qr(long amount) => _bank.Qrs.Values.Last(q => q.Amount == amount);
        private decimal AlfaPaid(Guid order) => _state.TryGetOrder(order).PaymentList.Where(p => p.TypeInfo.Id == AlfaType).Sum(p => p.Sum);

        /// <summary>Burger + Cola = 470.50: QR shown, paid in the bank's app, booked on the order.</summary>
        private Guid PaidOrder()
        {
            var order = NewOrder(Burger, Cola);
            HoldAuth(order);
            Assert.True(_bank.Pay(Qr(47050).QrcId));
            Assert.Equal(47050, HoldPayment(order).ApprovedSum);
            return order;
        }

        [Fact]
        public void HoldAuth_RegistersAQrForTheUnpaidSumAndShowsItsImage()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            var response = HoldAuth(order);
            var qr = Qr(47050);
            Assert.Equal("NTST", qr.Status);
            Assert.Equal(47050, response.MaxSum);
            Assert.Equal(AlfaType, response.PaymentTypeId);
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(qr.Payload)), response.AdditionalInfo.Data);
            Assert.Contains(qr.QrcId, _state.TryGetOrder(order).TryGetExternalData("AlfaSBPPluginKey"));
        }

        [Fact]
        public void HoldPayment_BooksThePaidSum_ARejectedQrIsDeclined()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            HoldAuth(order);
            Assert.True(_bank.Pay(Qr(47050).QrcId));
            var paid = HoldPayment(order);
            Assert.Equal(47050, paid.ApprovedSum);
            Assert.Equal(Qr(47050).TrxId, paid.AdditionalInfo.TransactionId);
            Assert.Equal(470.50m, AlfaPaid(order));

            var other = NewOrder(Cola);
            HoldAuth(other);
            Assert.True(_bank.Reject(Qr(12050).QrcId));
            Assert.Contains("Payment declined", Assert.Throws<ExternalOperationException>(() => HoldPayment(other)).Message);
            Assert.Equal(0m, AlfaPaid(other));
        }

        [Fact]
        public void OrderChanged_MovesThePaymentAndItsDataToTheNewOrder()
        {
            Start();
            var order = PaidOrder();
            var newOrder = NewOrder(Burger, Cola);
            Assert.Equal(47050, Kiosk<SbpOrderChangedRequest, SbpOrderChangedResponse>("orderChanged", new SbpOrderChangedRequest(order, newOrder, Guid.Empty, Key)).ApprovedSum);
            Assert.Equal(470.50m, AlfaPaid(newOrder));
            Assert.NotNull(_state.TryGetOrder(newOrder).TryGetExternalData("AlfaSBPPluginKey"));
            Assert.Null(_state.TryGetOrder(order).TryGetExternalData("AlfaSBPPluginKey"));
        }

        [Fact]
        public void CancelPayment_ReversesAPaidQrOnce_AnUnpaidQrHasNothingToReverse()
        {
            Start();
            var order = PaidOrder();
            var cancel = Kiosk<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(order, ""));
            Assert.Equal("OK", cancel.Status);
            Assert.Equal(Qr(47050).ReversalTrxId, cancel.TransactionId);
            var calls = _bank.Received.Count;
            Assert.Equal("OK", Kiosk<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(order, "")).Status);
            Assert.Equal(calls, _bank.Received.Count); // already reversed: the bank is not asked again

            var unpaid = NewOrder(Cola);
            HoldAuth(unpaid);
            Assert.Equal("OK", Kiosk<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(unpaid, "")).Status);
            Assert.Null(Qr(12050).ReversalTrxId);
        }

        [Fact]
        public void Till_PaysWithTheQrPaymentAndStornoReversesIt_ACashierPaymentOrOneWithoutQrFails()
        {
            Start();
            var order = PaidOrder();
            _state.PayOrder(_user, order, false);
            _state.StornoOrder(_user, order);
            Assert.NotNull(Qr(47050).ReversalTrxId);

            var plain = NewOrder(Cola);
            Assert.Contains("only silent payment", Assert.ThrowsAny<Exception>(() => _state.AddPayment(_user, plain, AlfaType, 120.50m)).Message);
            _state.AddPayment(_user, plain, AlfaType, 120.50m, external: true);
            Assert.Contains("Cannot find SBP external data", Assert.ThrowsAny<Exception>(() => _state.PayOrder(_user, plain, false)).Message);
        }

        [Fact]
        public void DeletingAPaidOrder_ReversesItsQr()
        {
            Start();
            var order = PaidOrder();
            _state.DeleteOrder(_user, order);
            Assert.NotNull(Qr(47050).ReversalTrxId);
        }

        [Fact]
        public void UnknownKeyAlias_TheBankRefusesAndNoQrIsShown()
        {
            Start(keyAlias: "wrong-alias");
            Assert.Contains("Error getting QR code", Assert.Throws<ExternalOperationException>(() => HoldAuth(NewOrder(Cola))).Message);
            Assert.Empty(_bank.Qrs);
        }
    }
}
