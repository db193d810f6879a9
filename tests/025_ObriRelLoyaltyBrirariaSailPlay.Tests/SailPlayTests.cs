/*
 * Drives the SailPlay loyalty plugin through the kiosk operations against SailPlayService, whose
 * first user starts with 500 points. Each test gets a fresh KioskSession and an order of one
 * Burger and one Cola. It then calls loyaltyCheck, loyaltyIdentify,
 * applyDiscountsAndGiftedProducts, holdAuth, holdPayment, cancelPayment, loyaltyLogout or
 * initializeExternalPlugin. It checks both the order in the host and the purchases and balance the
 * service records. Identify runs first in the tests that need a guest on the order.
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
    /// <summary>The SailPlay plugin as the kiosk drives it; the SailPlay replacement discounts Burger by 10%.</summary>
    public sealed class SailPlayTests : IDisposable
    {
        private const string Phone = "79990000001";
        private readonly SailPlayService _sailPlay = new SailPlayService();
        private readonly KioskSession _kiosk;
        private readonly Guid _order;

        public SailPlayTests()
        {
            _kiosk = new KioskSession("ObriRel.Loyalty.Briraria.SailPlay", _sailPlay, "SailPlay Briraria", "SailPlayLoyalty");
            _order = _kiosk.NewOrder(Burger, Cola);
        }

        public void Dispose() => _kiosk.Dispose();

        /// <summary>
        /// This is the service's first user's balance in whole points, while hold sums are in
        /// hundredths.
        /// </summary>
        private int Points => _sailPlay.Users[0].Total;
        private Order Order => _kiosk.Order(_order);

        private LoyaltyCheckGuestResponse Check(string phone)
            => _kiosk.Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.PHONE, phone, _order));
        private LoyaltyIdentifyGuestResponse Identify()
            => _kiosk.Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(Phone, IdentifierType.PHONE, _order));
        private LoyaltyApplyDiscountsAndGiftedProductsResponse Apply()
            => _kiosk.Call<LoyaltyApplyDiscountsAndGiftedProductsRequest, LoyaltyApplyDiscountsAndGiftedProductsResponse>("applyDiscountsAndGiftedProducts", new LoyaltyApplyDiscountsAndGiftedProductsRequest(_order, false));
        /// <summary>
        /// For example, 15000 is 150 points and becomes a payment of 150.
        /// </summary>
        private LoyaltyHoldPaymentResponse Hold(int sum)
            => _kiosk.Call<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>("holdPayment", new LoyaltyHoldPaymentRequest("", _order, sum, "", Guid.NewGuid(), "SailPlay Briraria"));

        [Fact]
        public void Check_KnownPhoneNeedsNoVerification_UnknownPhoneIsRefused_UnimplementedOperationsAreNotRegistered()
        {
            Assert.False(Check(Phone).AuthRequiresVerification);
            // An unknown phone fails with the service's code 2041 and its message. An operation
            // the plugin does not register is refused with a message of its own.
            var e = Assert.Throws<ExternalOperationException>(() => Check("70000000000"));
            Assert.Equal(((short)2041, "User with phone 70000000000 not found"), (e.Code, e.Message));
            Assert.Contains("doesn't registered operation", Assert.Throws<ExternalOperationException>(() =>
                _kiosk.Call<LoyaltyRegisterGuestRequest, LoyaltyRegisterGuestResponse>("loyaltyRegister", new LoyaltyRegisterGuestRequest(Phone, "Ivan", IdentifierType.PHONE, _order))).Message);
        }

        [Fact]
        public void Identify_ReturnsTheBalance_AndKeepsTheGuestOnTheOrder()
        {
            var guest = Identify();
            Assert.Equal((Phone, "Ivan", 500), (guest.CustomerPhone, guest.CustomerName, guest.WalletToReturn.Balance));
            // The guest is kept on the order as external data under AddedGuestExternalData, which
            // contains the phone.
            Assert.Contains(Phone, Order.TryGetExternalData("AddedGuestExternalData"));
        }

        [Fact]
        public void ApplyDiscounts_OnlyForAGuest_GivesTheServersPositionDiscount_WithoutStacking()
        {
            // Without a guest there are no discounts. Applying twice after identification still
            // gives a single 35 discount on Burger, taking ResultSum from 470.5 to 435.5.
            Assert.Null(Apply().Discounts);
            Identify();
            Apply();
            var discount = Apply().Discounts.Single();
            var burger = Order.ItemList.Single(i => i.Product.Id == Burger).Id;
            Assert.Equal((35m, 35m), (discount.DiscountSum, discount.DiscountSumByOrderItemId[burger]));
            Assert.Equal(435.5m, Order.ResultSum);
        }

        [Fact]
        public void HoldAuth_AllowsHalfTheDiscountedCart_InHundredths()
        {
            Identify();
            var auth = _kiosk.Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest("", "", "", _order));
            // MaxSum is half the discounted 435.50 cart, cut to whole points and given in
            // hundredths: 217.75 gives 217, so 21700. Points is the 500 balance times 100.
            Assert.Equal((21700, 50000, _kiosk.BonusType), (auth.MaxSum, auth.Points, auth.PaymentTypeId));
        }

        [Fact]
        public void HoldPayment_AddsTheBonusPayment_WhichTheTillConfirmsWhenTheOrderIsPaid_Once()
        {
            Identify();
            Apply();
            // The hold adds an external 150 bonus payment. The service's purchase, keyed by the
            // order id string, stays uncompleted until the order is paid.
            Assert.Equal(15000, Hold(15000).ApprovedSum);
            var payment = Order.PaymentList.Single();
            Assert.Equal((150m, _kiosk.BonusType, true), (payment.Sum, payment.TypeInfo.Id, payment.IsExternal));
            Assert.False(_sailPlay.Purchases[_order.ToString()].Completed);
            _kiosk.PayRestAndClose(_order);
            Assert.Equal(OrderStatus.Closed, Order.Status);
            // Money paid is 435.50 - 150 = 285.50, and 5% of that is 14.275, credited as 14
            // points.
            Assert.Equal(500 - 150 + 14, Points); // 5% of the 285.50 paid in money
        }

        [Fact]
        public void HoldPayment_OfMorePointsThanAllowed_IsRefused_AndLeavesNoPurchaseBehind()
        {
            Identify();
            // 30000 is 300 points against the 217 allowed. The plugin logs the purchase error and
            // adds no payment, and a later 200-point hold still succeeds.
            var e = Assert.Throws<ExternalOperationException>(() => Hold(30000));
            Assert.Equal("Not enough points: 300 asked, 217 available", e.Message);
            Assert.Empty(Order.PaymentList);
            Assert.Contains(_kiosk.State.Messages, m => m.StartsWith("error: Error while calling purchase create"));
            Assert.Equal(20000, Hold(20000).ApprovedSum);
        }

        [Fact]
        public void ClosedOrderOfAGuest_IsReportedAsAPurchase_OtherOrdersAreNot()
        {
            Identify();
            _kiosk.PayRestAndClose(_order);
            // Only the order with an identified guest becomes a purchase, and the Cola-only order
            // gets none.
            _kiosk.PayRestAndClose(_kiosk.NewOrder(Cola));
            var purchase = _sailPlay.Purchases.Values.Single();
            Assert.Equal((_order.ToString(), true, 0), (purchase.OrderNum, purchase.Completed, purchase.Writeoff));
            // No points were spent, so 5% of 435.50 is 21.775, credited as 21, and 500 + 21 = 521.
            Assert.Equal(521, Points);
        }

        [Fact]
        public void CancelPayment_DeletesThePurchase_AndTheBonusPayment()
        {
            Identify();
            Hold(10000);
            // Cancelling the 100-point hold removes both the service purchase and the bonus
            // payment.
            _kiosk.Call<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse>("cancelPayment", new LoyaltyCancelPaymentRequest(_order, "hold"));
            Assert.Empty(_sailPlay.Purchases);
            Assert.Empty(Order.PaymentList);
        }

        [Fact]
        public void Logout_DropsTheGuestTheDiscountAndThePurchase()
        {
            Identify();
            Apply();
            Hold(10000);
            _kiosk.Call<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>("loyaltyLogout", new LoyaltyCheckOutRequest(_order));
            // Logout clears the guest data and the discount, which puts ResultSum back to the
            // undiscounted 470.5, and it deletes the held purchase.
            Assert.Null(Order.TryGetExternalData("AddedGuestExternalData"));
            Assert.Equal(470.5m, Order.ResultSum);
            Assert.Empty(_sailPlay.Purchases);
        }

        [Fact]
        public void Initialize_KioskOlderThanItsMinimum_IsIncompatible_AndThePluginAsksToShutDown()
        {
            InitializeExternalPluginResponse Init(string kiosk) => _kiosk.Call<InitializeExternalPluginRequest, InitializeExternalPluginResponse>("initializeExternalPlugin",
                new InitializeExternalPluginRequest(new Version("0.30.0.0"), new Version(kiosk), "Kiosk", Cash));
            Assert.True(Init("0.31.0.0").Compatible);
            Assert.DoesNotContain(_kiosk.State.Messages, m => m.StartsWith("host: the plugin asked"));
            Assert.False(Init("0.29.0.0").Compatible);
            Assert.Contains(_kiosk.State.Messages, m => m.StartsWith("host: the plugin asked to be shut down"));
        }
    }
}
