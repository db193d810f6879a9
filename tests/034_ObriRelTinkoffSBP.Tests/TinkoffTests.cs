/*
 * Tests an SBP payment plugin, started in its own domain through SbpTestSession. The test's domain
 * makes the kiosk calls, and an in-process bank service keeps every payment in its Payments. Each
 * test calls Start, which loads the plugin with its settings pointed at the bank's BaseUrl. It
 * then drives orders through HoldAuth, HoldPayment and plugin calls such as cancelPayment and
 * orderChanged, or through host paying, storno and deletion. Results are read from the host's
 * orders and from the bank's payment statuses and request log.
 */
using System;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using Plugins.Tests;
using RemoteServices;
using Xunit;

namespace ObriRel.TinkoffSBP.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin (010's BrirariaSender); the bank is the replacement, in-process.
    /// </summary>
    public sealed class TinkoffTests : SbpTestSession
    {
        private static readonly Guid SbpType = Guid.Parse("5e2d0000-0000-4000-8000-000000000604");
        private const string Key = "SPB Tinkoff";

        private readonly TinkoffSbpService _bank;

        public TinkoffTests() : this(new TinkoffSbpService()) { }
        /// <summary>
        /// The public constructor chains here so that one bank object is both handed to the base
        /// class and kept in _bank.
        /// </summary>
        private TinkoffTests(TinkoffSbpService bank) : base("TINKOFF_SBP", bank, Key, SbpType) => _bank = bank;

        /// <summary>
        /// The settings come from the named App.config with the bank URL moved to BaseUrl and the
        /// terminal password replaced; the last test uses this to send a wrong one.
        /// </summary>
        private void Start(string password = TinkoffSbpService.Password)
            => StartPlugin("ObriRel.TinkoffSBP", settings => settings.Replace("http://127.0.0.1:7608/", BaseUrl).Replace(TinkoffSbpService.Password, password), from: "tinkoff.App.config");

        private string Cancel(Guid order) => Call<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(order, "")).Status;
        /// <summary>
        /// Single throws unless exactly one bank payment has this order's id as its OrderId.
        /// </summary>
        private TinkoffSbpService.Payment Payment(Guid order) => _bank.Payments.Values.Single(p => p.OrderId == order.ToString());
        /// <summary>
        /// An order that has been held and then paid at the bank by its payment id.
        /// </summary>
        private Guid PaidOrder() => PaidOrder(order => _bank.Pay(Payment(order).PaymentId));

        [Fact]
        public void HoldAuth_OpensABankPaymentForTheUnpaidSumAndShowsItsSbpPayload()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            var response = HoldAuth(order);
            // The bank amount is in hundredths: the unpaid 470.50 for Burger and Cola becomes
            // 47050.
            Assert.Equal(47050, Payment(order).Amount);
            Assert.Equal(47050, response.MaxSum);
            Assert.Equal(SbpType, response.PaymentTypeId);
            // The payload is a QR link made of a fixed prefix followed by the bank payment's id.
            Assert.StartsWith("https://qr.nspk.ru/TK" + Payment(order).PaymentId, response.AdditionalInfo.Data);
            // The payment id is kept in the order's external data under the plugin's key.
            Assert.Contains(Payment(order).PaymentId, State.TryGetOrder(order).TryGetExternalData("TINKOFF_SBP"));
        }

        [Fact]
        public void HoldPayment_BooksTheConfirmedSum_ACanceledPaymentIsDeclined()
        {
            Start();
            Assert.Equal(470.50m, SbpPaid(PaidOrder()));
            var other = NewOrder(Cola);
            HoldAuth(other);
            // The bank record is marked rejected directly, so HoldPayment must fail with
            // PaymentError and book nothing.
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
            // Moving the payment answers with the full 47050 approved, and the external data
            // leaves the old order for the new one.
            Assert.Equal(47050, Call<SbpOrderChangedRequest, SbpOrderChangedResponse>("orderChanged", new SbpOrderChangedRequest(order, newOrder, Guid.Empty, Key)).ApprovedSum);
            Assert.Equal(470.50m, SbpPaid(newOrder));
            Assert.NotNull(State.TryGetOrder(newOrder).TryGetExternalData("TINKOFF_SBP"));
            Assert.Null(State.TryGetOrder(order).TryGetExternalData("TINKOFF_SBP"));
        }

        [Fact]
        public void CancelPayment_RefundsAPaidPaymentOncePerSession_ClosesAnUnpaidQr()
        {
            State.OpenCafeSession(User);
            Start();
            var order = PaidOrder();
            Assert.Equal("OK", Cancel(order));
            Assert.Equal("REFUNDED", Payment(order).Status);
            var calls = _bank.Received.Count;
            Assert.Equal("OK", Cancel(order)); // refunded in this session: the bank is not asked again
            Assert.Equal(calls, _bank.Received.Count);
            State.CloseCafeSession(User);
            // WaitIdle lets the host finish closing the session before the next cancel.
            Assert.True(State.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Equal("OK", Cancel(order)); // a new session: the bank is asked, and has nothing left to refund
            Assert.Equal("GetState", _bank.Received.Last().Path.Split('/').Last());

            var unpaid = NewOrder(Cola);
            HoldAuth(unpaid);
            Assert.Equal("OK", Cancel(unpaid));
            // An unpaid QR is closed rather than refunded, which leaves its status CANCELED.
            Assert.Equal("CANCELED", Payment(unpaid).Status);
        }

        [Fact]
        public void Till_PaysWithTheQrPaymentAndStornoRefundsIt_PayingWithoutQrFails()
        {
            Start();
            var order = PaidOrder();
            State.PayOrder(User, order, false);
            State.StornoOrder(User, order);
            Assert.Equal("REFUNDED", Payment(order).Status);

            var plain = NewOrder(Cola);
            State.AddPayment(User, plain, SbpType, 120.50m);
            // An SBP-type payment added without a hold has no external data, so paying the order
            // fails with this message.
            Assert.Contains("Cannot find SBP external data", Assert.ThrowsAny<Exception>(() => State.PayOrder(User, plain, false)).Message);
        }

        [Fact]
        public void StornoWhileTheBankIsDown_IsRefused_AndRefundsOnceItIsBack()
        {
            Start();
            var order = PaidOrder();
            State.PayOrder(User, order, false);
            ServiceDown();
            // With the bank down, the storno is refused and the order stays Closed; once the bank
            // is back, the same storno refunds.
            Assert.ThrowsAny<Exception>(() => State.StornoOrder(User, order));
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, State.TryGetOrder(order).Status);
            ServiceUp();
            State.StornoOrder(User, order);
            Assert.Equal("REFUNDED", Payment(order).Status);
        }

        [Fact]
        public void DeletingAPaidOrder_RefundsIt()
        {
            Start();
            var order = PaidOrder();
            State.DeleteOrder(User, order);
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
