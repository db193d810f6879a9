/*
 * Drives the NewPay SBP plugin end to end against an in-process bank replacement served over TLS.
 * Each test starts the plugin with its settings pointed at the replacement, builds orders in the
 * host state, calls the kiosk's SBP operations, and checks both the bank's recorded operations and
 * the payments booked on the order. The bank instance handed to the base session is the same one
 * kept in _bank, so tests read its Operations directly. PaidOrder is the shared setup (QR shown,
 * the single bank operation paid, payment booked); later steps move, cancel, storno or delete that
 * payment.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Models.Sbp.Requests;
using Get.Component.KioskExternalOperations.Models.Sbp.Responses;
using Plugins.Tests;
using RemoteServices;
using Xunit;

namespace ObriRel.NewPaySBP.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin (010's BrirariaSender); NewPay is the TLS replacement, in-process.
    /// </summary>
    public sealed class NewPayTests : SbpTestSession
    {
        private static readonly Guid SbpType = Guid.Parse("5e2d0000-0000-4000-8000-000000000612");
        private const string Key = "SPB NewPay";

        private readonly NewPaySbpService _bank;

        public NewPayTests() : this(new NewPaySbpService()) { }
        /// <summary>
        /// The private constructor lets one NewPaySbpService instance reach both the base session,
        /// which serves it, and the _bank field; a field initialiser could not be passed to the
        /// base call.
        /// </summary>
        private NewPayTests(NewPaySbpService bank) : base("NEWPAY_SBP", bank, Key, SbpType, tls: true)
        {
            _bank = bank;
            // The SBP payment type has to exist in the host data before the plugin can book
            // payments of it; AddPaymentType skips it when it is already present.
            AddPaymentType(SbpType, "SBP NewPay", Key);
        }

        /// <summary>
        /// The plugin's .dll.config is rewritten with the default loopback address replaced by this
        /// session's BaseUrl, and the valid key replaced by apiKey, so a test can start the plugin
        /// with a bad key.
        /// </summary>
        private void Start(string apiKey = NewPaySbpService.ApiKey)
            => StartPlugin("ObriRel.NewPaySBP", settings => settings.Replace("https://127.0.0.1:7607/", BaseUrl).Replace(NewPaySbpService.ApiKey, apiKey));

        /// <summary>
        /// Single() requires exactly one bank operation, the one holdAuth created inside PaidOrder;
        /// the order argument of the lambda is ignored.
        /// </summary>
        private Guid PaidOrder() => PaidOrder(order => _bank.Pay(_bank.Operations.Keys.Single()));

        [Fact]
        public void HoldAuth_ShowsAQrImageOfThePaymentLinkForTheUnpaidSum()
        {
            Start();
            var response = HoldAuth(NewOrder(Burger, Cola));
            // The bank receives the cost in roubles (470.50), while the kiosk response carries it
            // in kopecks (47050).
            Assert.Equal(470.50m, _bank.Operations.Values.Single().Cost);
            Assert.Equal(47050, response.MaxSum);
            // The QR comes back as a base64-encoded image in AdditionalInfo.Data; decoding it as
            // an image checks that it really is a 400×400 picture.
            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(response.AdditionalInfo.Data))))
                Assert.Equal(new Size(400, 400), image.Size);
            Assert.Equal("3m", response.AdditionalInfo.Timer);
        }

        [Fact]
        public void HoldPayment_BooksThePaidCost_WithoutAQrItFails()
        {
            Start();
            Assert.Equal(470.50m, SbpPaid(PaidOrder()));
            // This Cola order never went through holdAuth, so the plugin has no init data for it
            // and holdPayment fails.
            var e = Assert.Throws<ExternalOperationException>(() => HoldPayment(NewOrder(Cola)));
            Assert.Equal("Cannot get init order data.", e.Message);
        }

        [Fact]
        public void OrderChanged_MovesThePaymentToTheNewOrder()
        {
            Start();
            var order = PaidOrder();
            var newOrder = NewOrder(Burger, Cola);
            // Guid.Empty is passed as the third argument; the approved sum stays the full 47050
            // kopecks, now booked on newOrder.
            var response = Call<SbpOrderChangedRequest, SbpOrderChangedResponse>("orderChanged", new SbpOrderChangedRequest(order, newOrder, Guid.Empty, Key));
            Assert.Equal(47050, response.ApprovedSum);
            Assert.Equal(470.50m, SbpPaid(newOrder));
        }

        [Fact]
        public void CancelPayment_CancelsTheOperationAndTakesThePaymentOffTheOrder()
        {
            Start();
            var order = PaidOrder();
            Assert.Equal("OK", Call<SbpCancelPaymentRequest, SbpCancelPaymentResponse>("cancelPayment", new SbpCancelPaymentRequest(order, "")).Status);
            var operation = _bank.Operations.Values.Single();
            Assert.True(operation.Canceled && operation.Returned);
            Assert.Equal(0m, SbpPaid(order));
        }

        [Fact]
        public void Till_PaysWithTheQrPayment_StornoReturnsItAndDropsTheQrData()
        {
            Start();
            var order = PaidOrder();
            State.PayOrder(User, order, false);
            State.StornoOrder(User, order);
            // The host processes the storno asynchronously, so the test waits for idle before
            // reading the bank's Returned flag.
            Assert.True(State.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.True(_bank.Operations.Values.Single().Returned);
            // After storno the order's QR data is gone, so holdPayment on it is refused just as
            // for an order that was never shown a QR.
            Assert.Throws<ExternalOperationException>(() => HoldPayment(order));
        }

        [Fact]
        public void StornoWhileNewPayIsDown_IsRefused_AndReturnsOnceItIsBack()
        {
            Start();
            var order = PaidOrder();
            State.PayOrder(User, order, false);
            // The refund cannot reach the bank while it is down, so storno throws and the order
            // stays Closed; ServiceUp serves again on the same port, so the plugin's configured
            // URL still works.
            ServiceDown();
            Assert.ThrowsAny<Exception>(() => State.StornoOrder(User, order));
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, State.TryGetOrder(order).Status);
            ServiceUp();
            State.StornoOrder(User, order);
            Assert.True(_bank.Operations.Values.Single().Returned);
        }

        [Fact]
        public void DeletingAPaidOrder_ReturnsThePayment()
        {
            Start();
            var order = PaidOrder();
            State.DeleteOrder(User, order);
            Assert.True(_bank.Operations.Values.Single().Returned);
        }

        [Fact]
        public void WrongApiKey_IsReportedToTheCashierAndTheQrRefused()
        {
            // A bad key makes the bank refuse. The plugin reports the error to the cashier through
            // the host messages and no bank operation is created.
            Start(apiKey: "wrong-key");
            Assert.Throws<ExternalOperationException>(() => HoldAuth(NewOrder(Cola)));
            Assert.Contains(State.Messages, m => m.StartsWith("error: Некорректный API-Ключ"));
            Assert.Empty(_bank.Operations);
        }
    }
}
