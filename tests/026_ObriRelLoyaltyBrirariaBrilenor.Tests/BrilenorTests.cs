/*
 * Drives the Tseh85 loyalty plugin through the kiosk operations against BrilenorService, whose
 * first client holds 300 points and is found by card. Each test starts a KioskSession and a
 * Burger-and-Cola order, and identifies the card on an order where it needs a client. It then
 * exercises holdAuth, holdPayment, cancelPayment, logout or register, checking the client's
 * points, the order's payments and the host's messages. holdAuth grants a limit only after
 * initializeExternalPlugin has given the kiosk's payment type, so Initialize runs first where a
 * limit is expected.
 */
using System;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using RemoteServices;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;
using static KioskLoyalty.Tests.KioskSession;

namespace KioskLoyalty.Tests
{
    /// <summary>The Tseh85 plugin as the kiosk drives it; the "cashdesk" replacement's client has 300 points.</summary>
    public sealed class BrilenorTests : IDisposable
    {
        /// <summary>
        /// The card is compared as a string, against CustomerId and the order's guest data.
        /// </summary>
        private const string Card = "5e2d0000-0000-4000-8000-00000000b101";
        private readonly BrilenorService _cashdesk = new BrilenorService();
        private readonly KioskSession _kiosk;
        private readonly Guid _order;

        public BrilenorTests()
        {
            _kiosk = new KioskSession("ObriRel.Loyalty.Briraria.Brilenor", _cashdesk, "Tseh85 Briraria", "Tseh85Loyalty");
            _order = _kiosk.NewOrder(Burger, Cola);
        }

        public void Dispose() => _kiosk.Dispose();

        /// <summary>
        /// This is the first client's balance in whole points, while hold sums are in hundredths.
        /// </summary>
        private int Points => _cashdesk.Clients[0].Points;
        private Order Order => _kiosk.Order(_order);

        private LoyaltyCheckGuestResponse Check(string card, IdentifierType type = IdentifierType.CARD)
            => _kiosk.Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(type, card, _order));
        private LoyaltyIdentifyGuestResponse Identify(Guid? order = null)
            => _kiosk.Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(Card, IdentifierType.CARD, order ?? _order));
        private LoyaltyHoldAuthResponse HoldAuth(Guid? order = null)
            => _kiosk.Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest("", "", "Tseh85 Briraria", order ?? _order));
        private LoyaltyHoldPaymentResponse Hold(int sum, Guid? order = null)
            => _kiosk.Call<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>("holdPayment", new LoyaltyHoldPaymentRequest("", order ?? _order, sum, "", Guid.NewGuid(), "Tseh85 Briraria"));
        private LoyaltyCancelPaymentResponse Cancel()
            => _kiosk.Call<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse>("cancelPayment", new LoyaltyCancelPaymentRequest(_order, "hold"));
        /// <summary>
        /// Supplies kiosk version 0.31 and Cash as the kiosk's payment type. Without this call,
        /// holdAuth returns no limit.
        /// </summary>
        private void Initialize() => _kiosk.Call<InitializeExternalPluginRequest, InitializeExternalPluginResponse>("initializeExternalPlugin",
            new InitializeExternalPluginRequest(new Version("0.30.0.0"), new Version("0.31.0.0"), "Kiosk", Cash));

        [Fact]
        public void Check_ClientCardNeedsNoVerification_UnknownCardAndOtherIdentifiersAreRefused()
        {
            Assert.False(Check(Card).AuthRequiresVerification);
            // Only card identifiers are accepted: an unknown card gets the service's not-found
            // message, and a phone identifier is refused.
            Assert.Equal("Клиент 123 не найден", Assert.Throws<ExternalOperationException>(() => Check("123")).Message);
            Assert.Contains("card only", Assert.Throws<ExternalOperationException>(() => Check("79990000001", IdentifierType.PHONE)).Message);
        }

        [Fact]
        public void Identify_ReturnsThePoints_AndKeepsTheClientOnTheOrder()
        {
            var guest = Identify();
            Assert.Equal((Card, "Ivan", 300), (guest.CustomerId, guest.CustomerName, guest.WalletToReturn.Balance));
            Assert.Contains(Card, Order.TryGetExternalData("AddedGuestExternalData"));
        }

        [Fact]
        public void HoldAuth_BeforeTheKioskGaveItsPaymentType_GivesNoLimitAndSaysWhy()
        {
            Identify();
            var auth = HoldAuth();
            // Before Initialize the limit is 0, and a single message explains why.
            Assert.Equal(0, auth.MaxSum);
            Assert.StartsWith("Оплата бонусами на киоске недоступна", auth.Messages.Single().Text);
        }

        [Fact]
        public void HoldAuth_AllowsTheBalance_OrWhatTheServiceSaysIsAvailable()
        {
            Initialize();
            Identify();
            // For the full order the limit is the whole 300-point balance (30000). For a Cola-only
            // order it is 12000, the amount the service reports available, which is below the
            // balance.
            Assert.Equal((30000, _kiosk.BonusType), (HoldAuth().MaxSum, HoldAuth().PaymentTypeId));
            var small = _kiosk.NewOrder(Cola);
            Identify(small);
            Assert.Equal(12000, HoldAuth(small).MaxSum);
        }

        [Fact]
        public void HoldPayment_DebitsThePoints_AndAddsTheBonusPayment_WhichTheTillPays()
        {
            Identify();
            // Holding 15000 (150 points) debits the client at once, leaving 150. It also adds an
            // external 150 bonus payment, and the cash paid by PayRestAndClose completes the
            // order.
            Assert.Equal(15000, Hold(15000).ApprovedSum);
            Assert.Equal(150, Points);
            var payment = Order.PaymentList.Single();
            Assert.Equal((150m, _kiosk.BonusType, true), (payment.Sum, payment.TypeInfo.Id, payment.IsExternal));
            _kiosk.PayRestAndClose(_order);
            Assert.Equal(OrderStatus.Closed, Order.Status);
        }

        [Fact]
        public void HoldPayment_OfMorePointsThanAvailable_IsRefused()
        {
            Identify();
            // 40000 asks for 400 points out of 300. The service's message is passed through, the
            // points stay, no payment is added, and an error lands in the host messages.
            Assert.Equal("Недостаточно баллов, доступно: 300", Assert.Throws<ExternalOperationException>(() => Hold(40000)).Message);
            Assert.Equal(300, Points);
            Assert.Empty(Order.PaymentList);
            Assert.Contains(_kiosk.State.Messages, m => m.StartsWith("error: Недостаточно баллов"));
        }

        [Fact]
        public void CancelPayment_RefundsThePoints_AndRemovesTheBonusPayment_Once()
        {
            Identify();
            Hold(15000);
            // Cancelling refunds the held 150 points and removes the payment. A second cancel
            // finds no successful transaction and throws.
            Cancel();
            Assert.Equal(300, Points);
            Assert.Empty(Order.PaymentList);
            Assert.Contains("successful transaction", Assert.Throws<ExternalOperationException>(() => Cancel()).Message);
        }

        [Fact]
        public void CancelPayment_WithTheBonusPaymentGone_RefundsOnce_NotTheClientsOtherPurchase()
        {
            var other = _kiosk.NewOrder(Cola);
            Identify(other);
            Hold(5000, other);
            Identify();
            Hold(10000);
            // The main order's 100-point hold loses its payment first. The first cancel then
            // complains about the missing payment item, but the second finds no successful
            // transaction left, so the hold was refunded once. The final 250 is 300 minus the
            // other order's 50-point hold, which stays untouched.
            _kiosk.State.DeletePayment(_kiosk.User, _order, Order.PaymentList.Single().Id);
            Assert.Contains("payment item", Assert.Throws<ExternalOperationException>(() => Cancel()).Message);
            Assert.Contains("successful transaction", Assert.Throws<ExternalOperationException>(() => Cancel()).Message);
            Assert.Equal(250, Points);
        }

        [Fact]
        public void Logout_ForgetsTheClient()
        {
            Identify();
            _kiosk.Call<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>("loyaltyLogout", new LoyaltyCheckOutRequest(_order));
            // After logout the order has no guest external data, so holdAuth fails with this
            // message.
            Assert.Equal("Order not contains identify external data!", Assert.Throws<ExternalOperationException>(() => HoldAuth()).Message);
        }

        [Fact]
        public void Register_IsServedButNotImplemented()
        {
            // Unlike in the SailPlay plugin, loyaltyRegister is registered here, but it answers
            // with a not-implemented error.
            Assert.Contains("not implemented", Assert.Throws<ExternalOperationException>(() => _kiosk.Call<LoyaltyRegisterGuestRequest, LoyaltyRegisterGuestResponse>(
                "loyaltyRegister", new LoyaltyRegisterGuestRequest("79990000001", "Ivan", IdentifierType.CARD, _order))).Message);
        }
    }
}
