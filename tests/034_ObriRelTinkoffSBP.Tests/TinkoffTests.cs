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

namespace ObriRel.TinkoffSBP.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin (010's BrirariaSender); the bank is the replacement, in-process.
    /// </summary>
    public sealed class TinkoffTests : IDisposable
    {
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201");
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        private static readonly Guid SbpType = Guid.Parse("5e2d0000-0000-4000-8000-000000000604");
        private const string Key = "SPB Tinkoff";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tk-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly TinkoffSbpService _bank = new TinkoffSbpService();
        private readonly RemoteServiceHost _server;
        private readonly PluginHost _host;
        private readonly Guid _user;

        public TinkoffTests()
        {
            _state.Output = TextWriter.Null;
            _user = _state.Data.Users[0].Id;
            _server = new RemoteServiceHost(_bank);
            _host = new PluginHost(_state, _dir);
            new PluginDomain().Attach(_state, "kiosk", Path.Combine(_dir, "kiosk"), Path.Combine(_dir, "kiosk-config"));
        }

        public void Dispose()
        {
            _host.Dispose();
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        private void Start(string password = TinkoffSbpService.Password)
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            var plugin = Path.Combine(bin, "ObriRel.TinkoffSBP.dll");
            File.WriteAllText(plugin + ".config", File.ReadAllText(Path.Combine(bin, "tinkoff.App.config"))
                .Replace("http://127.0.0.1:7608/", _server.BaseUrl).Replace(TinkoffSbpService.Password, password));
            _host.Load(plugin);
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
                return sender.CallExternalOperation<TRequest, TResponse>("TINKOFF_SBP", request, operation);
        }

        private SbpHoldAuthResponse HoldAuth(Guid order) => Kiosk<SbpHoldAuthRequest, SbpHoldAuthResponse>("holdAuth", new SbpHoldAuthRequest("", "", Key, order));
        private SbpHoldPaymentResponse HoldPayment(Guid order) => Kiosk<SbpHoldPaymentRequest, SbpHoldPaymentResponse>("holdPayment", new SbpHoldPaymentRequest("", order, 0, "", Guid.Empty, Key));
        private string Cancel(Guid order) => Kiosk<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(order, "")).Status;
        private TinkoffSbpService.Payment Payment(Guid order) => _bank.Payments.Values.Single(p => p.OrderId == order.ToString());

        /// <summary>Burger + Cola = 470.50: QR shown, paid in the bank's app, booked on the order.</summary>
        private Guid PaidOrder()
        {
            var order = NewOrder(Burger, Cola);
            HoldAuth(order);
            Assert.True(_bank.Pay(Payment(order).PaymentId));
            Assert.Equal(47050, HoldPayment(order).ApprovedSum);
            return order;
        }

        private decimal SbpPaid(Guid order) => _state.TryGetOrder(order).PaymentList.Where(p => p.TypeInfo.Id == SbpType).Sum(p => p.Sum);

        [Fact]
        public void HoldAuth_OpensABankPaymentForTheUnpaidSumAndShowsItsSbpPayload()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            var response = HoldAuth(order);
            Assert.Equal(47050, Payment(order).Amount);
            Assert.Equal(47050, response.MaxSum);
            Assert.Equal(SbpType, response.PaymentTypeId);
            Assert.StartsWith("https://qr.nspk.ru/TK" + Payment(order).PaymentId, response.AdditionalInfo.Data);
            Assert.Contains(Payment(order).PaymentId, _state.TryGetOrder(order).TryGetExternalData("TINKOFF_SBP"));
        }

        [Fact]
        public void HoldPayment_BooksTheConfirmedSum_ACanceledPaymentIsDeclined()
        {
            Start();
            Assert.Equal(470.50m, SbpPaid(PaidOrder()));
            var other = NewOrder(Cola);
            HoldAuth(other);
            Payment(other).Status = "REJECTED";
            var e = Assert.Throws<ExternalOperationException>(() => HoldPayment(other));
            Assert.Equal((short)ExternalOperationErrorCode.PaymentError, e.Code);
            Assert.Equal(0m, SbpPaid(other));
        }

        [Fact]
        public void OrderChanged_MovesThePaymentAndItsDataToTheNewOrder()
        {
            Start();
            var order = PaidOrder();
            var newOrder = NewOrder(Burger, Cola);
            Assert.Equal(47050, Kiosk<SbpOrderChangedRequest, SbpOrderChangedResponse>("orderChanged", new SbpOrderChangedRequest(order, newOrder, Guid.Empty, Key)).ApprovedSum);
            Assert.Equal(470.50m, SbpPaid(newOrder));
            Assert.NotNull(_state.TryGetOrder(newOrder).TryGetExternalData("TINKOFF_SBP"));
            Assert.Null(_state.TryGetOrder(order).TryGetExternalData("TINKOFF_SBP"));
        }

        [Fact]
        public void CancelPayment_RefundsAPaidPaymentOncePerSession_ClosesAnUnpaidQr()
        {
            _state.OpenCafeSession(_user);
            Start();
            var order = PaidOrder();
            Assert.Equal("OK", Cancel(order));
            Assert.Equal("REFUNDED", Payment(order).Status);
            var calls = _bank.Received.Count;
            Assert.Equal("OK", Cancel(order)); // refunded in this session: the bank is not asked again
            Assert.Equal(calls, _bank.Received.Count);
            _state.CloseCafeSession(_user);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Equal("OK", Cancel(order)); // a new session: the bank is asked, and has nothing left to refund
            Assert.Equal("GetState", _bank.Received.Last().Path.Split('/').Last());

            var unpaid = NewOrder(Cola);
            HoldAuth(unpaid);
            Assert.Equal("OK", Cancel(unpaid));
            Assert.Equal("CANCELED", Payment(unpaid).Status);
        }

        [Fact]
        public void Till_PaysWithTheQrPaymentAndStornoRefundsIt_PayingWithoutQrFails()
        {
            Start();
            var order = PaidOrder();
            _state.PayOrder(_user, order, false);
            _state.StornoOrder(_user, order);
            Assert.Equal("REFUNDED", Payment(order).Status);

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
            Assert.Equal("REFUNDED", Payment(order).Status);
        }

        [Fact]
        public void WrongTerminalPassword_TheBankRefusesTheTokenAndNoQrIsShown()
        {
            Start(password: "wrong");
            Assert.Contains("Неверный токен", Assert.Throws<ExternalOperationException>(() => HoldAuth(NewOrder(Cola))).Message);
            Assert.Empty(_bank.Payments);
        }
    }
}
