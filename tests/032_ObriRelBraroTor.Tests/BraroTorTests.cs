/*
 * Exercises the SBP payment plugin the way a kiosk would. The test session calls the plugin's
 * external operations by name, while an in-process TLS bank service records QR codes, payments and
 * refunds that the tests then alter or inspect. Start rewrites the plugin's settings to this
 * bank's address, certificate folder and QR lifetime before starting it, so every test calls it
 * first. Sums travel to the bank in kopecks: an order of 470.50 appears as 47050.
 */
using System;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using Plugins.Tests;
using RemoteServices;
using Xunit;

namespace ObriRel.BraroTor.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin, calling the plugin's external operations through 010's BrirariaSender; the bank is the
    /// TLS replacement, in-process.
    /// </summary>
    public sealed class BraroTorTests : SbpTestSession
    {
        private static readonly Guid SbpType = Guid.Parse("5e2d0000-0000-4000-8000-000000000611");
        private const string Key = "SPB Mirorel";

        private readonly BraroTorBankService _bank;

        /// <summary>
        /// Chains to the private constructor so that one bank instance goes both to the base
        /// session and to _bank.
        /// </summary>
        public BraroTorTests() : this(new BraroTorBankService()) { }
        private BraroTorTests(BraroTorBankService bank) : base("BRAROTOR", bank, Key, SbpType, tls: true)
        {
            _bank = bank;
            AddPaymentType(SbpType, "SBP Mirorel", Key);
        }

        private void Start(string baseUrl = null, int qrMinutes = 10)
            => StartPlugin("ObriRel.BraroTor", settings => settings.Replace("https://127.0.0.1:7606/", baseUrl ?? BaseUrl)
                .Replace("stubs/RemoteServices/certs", TlsRemoteServiceHost.CertificatesDirectory).Replace("<value>10</value>", $"<value>{qrMinutes}</value>"));

        /// <summary>
        /// Pays the single QR the bank holds, so it fails if more than one QR is outstanding.
        /// </summary>
        private Guid PaidOrder() => PaidOrder(order => _bank.Pay(_bank.Qrs.Keys.Single()));

        [Fact]
        public void HoldAuth_ShowsTheQrOfTheWholeUnpaidSumInKopecks()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            var response = HoldAuth(order);
            var qr = _bank.Qrs.Values.Single();
            // Burger 350 plus cola 120.50 gives 470.50, which is 47050 kopecks.
            Assert.Equal(47050, qr.Amount);
            Assert.Equal(47050, response.MaxSum);
            Assert.Equal(SbpType, response.PaymentTypeId);
            // The response carries the QR payload as UTF-8 bytes in Base64.
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(qr.Payload)), response.AdditionalInfo.Data);
            Assert.Equal("10m", response.AdditionalInfo.Timer);
            Assert.Contains(qr.QrcId, State.TryGetOrder(order).TryGetExternalData("BRAROTOR"));
        }

        [Fact]
        public void HoldPayment_WaitsForThePaidQrAndBooksTheWholeSum_ExpiredQrIsDeclined()
        {
            Start();
            var order = PaidOrder();
            Assert.Equal(470.50m, SbpPaid(order));

            var other = NewOrder(Burger);
            HoldAuth(other);
            // Picks the burger-only QR (350, so 35000 kopecks) and puts its expiry a minute in the
            // past.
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
            // After the move, the approved sum and the booked payment follow the new order, and
            // the external data leaves the old one.
            var response = Call<SbpOrderChangedRequest, SbpOrderChangedResponse>("orderChanged", new SbpOrderChangedRequest(order, newOrder, Guid.Empty, Key));
            Assert.Equal(47050, response.ApprovedSum);
            Assert.Equal(470.50m, SbpPaid(newOrder));
            Assert.NotNull(State.TryGetOrder(newOrder).TryGetExternalData("BRAROTOR"));
            Assert.Null(State.TryGetOrder(order).TryGetExternalData("BRAROTOR"));
        }

        [Fact]
        public void CancelPayment_RefundsThePaidSumWithASignedRequest_OnlyOnce()
        {
            Start();
            var order = PaidOrder();
            var request = new SbpCancelPaymentRequest(order, "");
            Assert.Equal("OK", Call<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", request).Status);
            var refund = _bank.Refunds.Values.Single();
            Assert.Equal(47050, refund.Amount);
            Assert.True(refund.Done);
            // A second cancel of the same order throws, and the bank still has only the first
            // refund.
            Assert.Throws<ExternalOperationException>(() => Call<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", request));
            Assert.Single(_bank.Refunds);
        }

        [Fact]
        public void Till_PaysWithTheQrPaymentAndStornoRefundsIt_PayingWithoutQrFails()
        {
            Start();
            var order = PaidOrder();
            State.PayOrder(User, order, false);
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, State.TryGetOrder(order).Status);
            State.StornoOrder(User, order);
            Assert.Equal(47050, _bank.Refunds.Values.Single().Amount);

            var plain = NewOrder(Cola);
            // The SBP payment is added without a hold, so the order has no QR data and closing it
            // fails.
            State.AddPayment(User, plain, SbpType, 120.50m);
            Assert.Contains("Cannot find SBP external data", Assert.ThrowsAny<Exception>(() => State.PayOrder(User, plain, false)).Message);
        }

        [Fact]
        public void DeletingAPaidOrder_RefundsIt()
        {
            Start();
            var order = PaidOrder();
            State.DeleteOrder(User, order);
            Assert.Equal(47050, _bank.Refunds.Values.Single().Amount);
        }

        [Fact]
        public void DeletingAnOrderWhoseQrPaymentStaysInProgress_EndsOnceTheQrLifetimeIsOver()
        {
            // A zero-minute QR lifetime and a QR forced to IN_PROGRESS: the deletion must return
            // within 30 seconds and refund nothing.
            Start(qrMinutes: 0);
            var order = NewOrder(Burger);
            HoldAuth(order);
            _bank.Qrs.Values.Single().Status = "IN_PROGRESS";
            Assert.True(System.Threading.Tasks.Task.Run(() => State.DeleteOrder(User, order)).Wait(TimeSpan.FromSeconds(30)));
            Assert.Empty(_bank.Refunds);
        }

        [Fact]
        public void PlainHttpBankAddress_IsRefusedAndThePluginShutsDown()
        {
            // Only the scheme is changed to http; the plugin refuses the address and asks the host
            // to shut it down.
            Start(BaseUrl.Replace("https://", "http://"));
            Assert.Contains(State.Messages, m => m.StartsWith("error: Неверный BaseURL."));
            Assert.Contains(State.Messages, m => m.StartsWith("host: the plugin asked to be shut down"));
        }
    }
}
