/*
 * Tests the MindBox loyalty plugin with one plugin session shared by all tests through an xUnit
 * class fixture. MindBoxHost starts the plugin against MindBoxApi, a MindBoxService subclass that
 * can strip balances from its answers. Because the session lives across tests, each MindBoxTests
 * constructor first resets the shared state: the guest balance, the flag, and the recorded orders
 * and requests. It then makes a fresh order of two burgers and initializes the kiosk link. Tests
 * identify guests, hold bonus payments, apply promo codes and close or storn orders, and check the
 * sums against what the service recorded; in these tests the balance rises by 5 % of what is paid
 * in cash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Plugins.Tests;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;
using static Plugins.Tests.PluginTestSession;

namespace ObriRel.MindBox.Tests
{
    /// <summary>
    /// The plugin as FrontHost starts it, against the MindBox replacement, loaded once for the class
    /// (Mono crashes when System.Reactive subscribes in a second plugin domain of one process).
    /// </summary>
    public sealed class MindBoxHost : PluginTestSession
    {
        public readonly MindBoxApi Api;

        public MindBoxHost() : this(new MindBoxApi()) { }
        /// <summary>
        /// Builds the API first so the same instance is both handed to the session and kept in Api
        /// for tests to inspect and change.
        /// </summary>
        private MindBoxHost(MindBoxApi api) : base("MindBox", api)
        {
            Api = api;
            // The plugin is started once, here, for the whole test class; its config's fixed URL
            // is replaced by the session's.
            StartPlugin("ObriRel.MindBox", settings => settings.Replace("http://127.0.0.1:9030/", BaseUrl));
        }
    }

    /// <summary>The replacement; while NoBalances is set, guests have no balances (none under the main name).</summary>
    public sealed class MindBoxApi : MindBoxService
    {
        /// <summary>
        /// Public and checked on every request, so a test can switch it on and off between calls.
        /// </summary>
        public bool NoBalances;

        public override Response Handle(Request r)
        {
            var response = base.Handle(r);
            // Responses pass unchanged unless the flag is set and the body mentions "balances";
            // only then is that array emptied and the answer rebuilt as JSON.
            if (!NoBalances || !response.Body.Contains("\"balances\"")) return response;
            var json = Newtonsoft.Json.Linq.JObject.Parse(response.Body);
            json["balances"] = new Newtonsoft.Json.Linq.JArray();
            return Response.Json(json);
        }
    }

    /// <summary>The test plays the kiosk plugin, calling the plugin's operations through the host with 010's sender.</summary>
    public sealed class MindBoxTests : IClassFixture<MindBoxHost>
    {
        /// <summary>
        /// Ivan is the key of the default guest in the service's Customers, written without '+';
        /// Key is the payment system name given with holds.
        /// </summary>
        private const string Ivan = "79990000001", Key = "MindBox";
        private static readonly Guid Kiosk = Guid.Parse("5e2d0000-0000-4000-8000-000000000606");
        private static readonly Guid Bonus = Guid.Parse("5e2d0000-0000-4000-8000-0000000006e1");

        private readonly MindBoxApi _api;
        private readonly HostState _state;
        private readonly PluginTestSession _session;
        private readonly Guid _user;
        private readonly Guid _orderId;

        public MindBoxTests(MindBoxHost host)
        {
            (_api, _state, _session, _user) = (host.Api, host.State, host, host.User);
            // The fixture outlives each test, so the balance, flag and recorded traffic are put
            // back before every test; otherwise the sums asserted below would depend on test
            // order.
            _api.Customers[Ivan].Balance = 500;
            _api.NoBalances = false;
            _api.Orders.Clear();
            _api.Received.Clear();
            // Every test starts with a new order of two burgers (700), so earlier tests' orders
            // never interfere.
            _orderId = NewOrder(2);
            // The kiosk link must be initialized and compatible before any loyalty operation is
            // called.
            Assert.True(Call<InitializeExternalPluginRequest, InitializeExternalPluginResponse>("initializeExternalPlugin",
                new InitializeExternalPluginRequest(new Version(1, 0, 0, 0), new Version(1, 2, 0, 0), "Kiosk", Kiosk)).Compatible);
        }

        private void Submit(params EditCommand[] commands) => _session.Submit(commands);
        private TResponse Call<TRequest, TResponse>(string operation, TRequest request) => _session.Call<TRequest, TResponse>(operation, request);

        /// <summary>
        /// Unlike a plain code, this keeps null, so a refusal without a code does not equal any
        /// expected code.
        /// </summary>
        private short? Refused(Action call) => Assert.Throws<ExternalOperationException>(call).Code;
        private Order Order => _state.TryGetOrder(_orderId);
        private decimal Balance => _api.Customers[Ivan].Balance;

        /// <summary>
        /// The default phone is written in another format than the stored key "79990000001";
        /// identification is expected to find the same guest anyway.
        /// </summary>
        private LoyaltyIdentifyGuestResponse Identify(string phone = "8 (999) 000-00-01", Guid? order = null)
            => Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(phone, IdentifierType.PHONE, order ?? _orderId));

        /// <summary>
        /// No customer id is passed, so the hold is for the guest already identified on the order;
        /// the sum is in kopecks.
        /// </summary>
        private LoyaltyHoldPaymentResponse HoldPayment(int sum, Guid? order = null)
            => Call<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>("holdPayment", new LoyaltyHoldPaymentRequest(null, order ?? _orderId, sum, null, Guid.NewGuid(), Key));

        private LoyaltyAddCouponResponse AddCoupon(string code)
            => Call<LoyaltyAddCouponRequest, LoyaltyAddCouponResponse>("addCoupon", new LoyaltyAddCouponRequest(_orderId, code));

        private void Close(decimal cash, Guid? order = null)
        {
            _state.AddPayment(_user, order ?? _orderId, Cash, cash);
            // Waits for the host after closing, so the service has been sent the order before
            // assertions read it.
            _state.PayOrder(_user, order ?? _orderId, true);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void GuestIdentified_PaysWithBonuses_ClosedOrderIsSent()
        {
            Assert.False(Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.PHONE, "+7 999 000-00-01", _orderId)).AuthRequiresVerification);
            var guest = Identify();
            Assert.Equal(("Petrov Ivan ", "1001", 500), (guest.CustomerName, guest.CustomerId, guest.WalletToReturn.Balance));

            // 700 of order: half may be paid with bonuses.
            var auth = Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest(null, null, Key, _orderId));
            // 35000 kopecks is half the 700 order; Points 50000 is the whole 500 balance in
            // kopecks.
            Assert.Equal((35000, 50000, Bonus), (auth.MaxSum, auth.Points, auth.PaymentTypeId));
            Assert.Equal(20050, HoldPayment(20050).ApprovedSum);
            Assert.Equal(200.5m, Order.PaymentList.Single(p => p.TypeInfo.Id == Bonus).Sum);

            // 700 − 200.5 paid with bonuses leaves 499.5 for cash.
            Close(499.5m);
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, Order.Status);
            var sent = _api.Orders.Single();
            Assert.Equal((_orderId.ToString(), 200.5m, 499.5m), (sent.ExternalId, sent.Spent, sent.Total));
            // 5 % of the 499.5 paid in cash is 24.975, which appears as 24.98.
            Assert.Equal(500 - 200.5m + 24.98m, Balance);
        }

        [Fact]
        public void GuestWithoutTheMainBalance_IsIdentified_ClosedOrderIsSent()
        {
            _api.NoBalances = true;
            // With balances stripped the guest is still identified, with a wallet of 0, and the
            // closed order still carries the phone.
            Assert.Equal(0, Identify().WalletToReturn.Balance);
            Close(700);
            Assert.Equal((_orderId.ToString(), Ivan), (_api.Orders.Single().ExternalId, _api.Orders.Single().Phone));
        }

        [Fact]
        public void AnonymousClosedOrderIsSent_StornoGivesTheBonusesBack()
        {
            // Prices the order with no guest; its stored customer info then has no "customer"
            // entry, and the closed order is sent without a phone.
            Call<LoyaltyApplyDiscountsAndGiftedProductsResponse>(); // no guest: priced as anonymous
            Assert.DoesNotContain("\"customer\"", Order.TryGetExternalData("MindBoxCustomerInfo"));
            Close(700);
            Assert.Null(_api.Orders.Single().Phone);

            // One burger is 350: 100 paid with bonuses and 250 in cash, earning 12.5. Storno
            // returns both and leaves the balance at 500.
            var second = NewOrder();
            Identify(order: second);
            HoldPayment(10000, second);
            _state.AddPayment(_user, second, Cash, 250);
            _state.PayOrder(_user, second, true);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Equal(500 - 100 + 12.5m, Balance);
            _state.StornoOrder(_user, second);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Equal(500m, Balance);
            Assert.Equal("iikoReturn", _api.Orders.Last().Status);
            // The storno is reported once, as a status change, with the order marked iikoReturn.
            Assert.Single(_api.Received, r => r.Query["operation"] == "Kiosk.ChangeOrderStatus");
        }

        /// <summary>
        /// T only tells this overload apart from the two-parameter Call; it always applies
        /// discounts and gifts to _orderId.
        /// </summary>
        private LoyaltyApplyDiscountsAndGiftedProductsResponse Call<T>() where T : LoyaltyApplyDiscountsAndGiftedProductsResponse
            => Call<LoyaltyApplyDiscountsAndGiftedProductsRequest, LoyaltyApplyDiscountsAndGiftedProductsResponse>("applyDiscountsAndGiftedProducts", new LoyaltyApplyDiscountsAndGiftedProductsRequest(_orderId, false));

        /// <summary>
        /// Defaults to one burger (350), not the two of the order made in the constructor.
        /// </summary>
        private Guid NewOrder(int burgers = 1) => _session.NewOrder(Burger, burgers);

        [Fact]
        public void PromoCodeGivesTheDiscount_ReappliedWhenTheOrderChanges()
        {
            Identify();
            var coupon = AddCoupon("SALE10");
            Assert.Equal("Промокод \"SALE10\" активирован", coupon.AdditionalInfo.Single().Header);
            // SALE10 takes 10 % off 700, leaving 630.
            Assert.Equal(630m, Order.ResultSum);

            Submit(new EditCommand { Kind = "AddProduct", OrderId = _orderId, ItemId = Guid.NewGuid(), ProductId = Cola, Amount = 2 });
            var applied = Call<LoyaltyApplyDiscountsAndGiftedProductsResponse>();
            // Two colas bring the order to 941; 10 % of that is 94.1, so 846.9 remains, and the
            // per-item split adds up to the whole discount.
            Assert.Equal(94.1m, applied.Discounts.Single().DiscountSum);
            Assert.Equal(846.9m, Order.ResultSum);
            Assert.Equal(94.1m, applied.Discounts.Single().DiscountSumByOrderItemId.Values.Sum());
        }

        [Fact]
        public void DiscountTheServiceNoLongerGives_IsRemoved()
        {
            _api.PromoCodes["FADE10"] = 0.10m;
            Identify();
            AddCoupon("FADE10");
            Assert.Equal(630m, Order.ResultSum);
            _api.PromoCodes["FADE10"] = 0m;
            // Once the service gives the code 0, applying again returns no discounts and removes
            // the one on the order, putting it back at 700.
            Assert.Null(Call<LoyaltyApplyDiscountsAndGiftedProductsResponse>().Discounts);
            Assert.Equal(700m, Order.ResultSum);
        }

        [Fact]
        public void SurchargeOnTwoUnits_IsSpreadOverTheUnitPrice()
        {
            var item = Order.ItemList.Single().Id;
            // A discount of −70 on the single line of two burgers is a surcharge: 700 + 70 = 770
            // is sent as 385 per item with quantity 2.
            Submit(new EditCommand { Kind = "SelectiveDiscount", OrderId = _orderId, RefId = Guid.Parse("5e2d0000-0000-4000-8000-000000000801"), Sums = new Dictionary<Guid, decimal> { [item] = -70 } });
            Identify();
            var line = _api.Received.Last(r => r.Body.Contains("\"lines\"")).Json["order"]["lines"].Single();
            Assert.Equal((385m, 2m), ((decimal)line["basePricePerItem"], (decimal)line["quantity"]));
        }

        [Fact]
        public void PaymentMovesToTheNewOrder_CancelAfterCloseReverses_Logout()
        {
            Identify();
            HoldPayment(10000);
            var newOrder = NewOrder();
            var moved = Call<LoyaltyOrderChangedRequest, LoyaltyOrderChangedResponse>("orderChanged", new LoyaltyOrderChangedRequest(_orderId, newOrder, Guid.NewGuid(), Key));
            // The whole 100 moves to the new order, and the guest's data leaves the old one.
            Assert.Equal(10000, moved.ApprovedSum);
            Assert.Equal(100m, _state.TryGetOrder(newOrder).PaymentList.Single(p => p.TypeInfo.Id == Bonus).Sum);
            Assert.Null(Order.TryGetExternalData("MindBoxCustomerInfo"));
            // The new one-burger order is 350: 100 in bonuses plus 250 in cash.
            Close(250, newOrder); // the bonus payment is paid with the guest's data moved along
            Assert.Equal((newOrder.ToString(), 100m), (_api.Orders.Single().ExternalId, _api.Orders.Single().Spent));

            var again = NewOrder();
            Identify(order: again);
            Assert.Equal("OK", Call<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>("loyaltyLogout", new LoyaltyCheckOutRequest(again)).Status);
            Assert.DoesNotContain("\"customer\"", _state.TryGetOrder(again).TryGetExternalData("MindBoxCustomerInfo"));

            Identify();
            HoldPayment(10000);
            Close(600);
            // The first closing gives 500 − 100 + 12.5 = 412.5; the second spends 100 and earns 5
            // % of 600, giving 342.5.
            Assert.Equal(500 - 100 + 12.5m - 100 + 30m, Balance);
            // Cancelling the payment of the closed order reverses both its spending and its
            // earning, back to 412.5.
            Assert.Equal("OK", Call<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse>("cancelPayment", new LoyaltyCancelPaymentRequest(_orderId, null)).Status);
            Assert.Equal(500 - 100 + 12.5m, Balance);
        }

        [Fact]
        public void Refusals()
        {
            // No identification yet: nothing to hold, and the MindBox payment type refuses to pay.
            Assert.Equal((short)2041, Refused(() => Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest(null, null, Key, _orderId))));
            // Without an identified guest, the bonus payment type must stop the order from
            // closing.
            _state.AddPayment(_user, _orderId, Bonus, 100);
            _state.AddPayment(_user, _orderId, Cash, 600);
            Assert.ThrowsAny<Exception>(() => _state.PayOrder(_user, _orderId, true));
            Assert.NotEqual(Resto.Front.Api.Data.Orders.OrderStatus.Closed, Order.Status);
            // Unknown guest, identifier type not taken, zero sum.
            Assert.Contains("not found", Assert.Throws<ExternalOperationException>(() => Identify("79990000009")).Message);
            // An ID identifier is not accepted for this plugin and is refused with 2041, like a
            // zero sum.
            Assert.Equal((short)2041, Refused(() => Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest("1", IdentifierType.ID, _orderId))));
            Identify();
            Assert.Equal((short)2041, Refused(() => HoldPayment(0)));
            // More than allowed: only the allowed part is paid.
            Assert.Equal(35000, HoldPayment(60000).ApprovedSum);
            // A guest whose spending is blocked: the service does not calculate, nothing is paid.
            var other = NewOrder();
            Identify("79990000003", other);
            // A guest whose spending is blocked is refused with 2051 and gets no payment on the
            // order.
            Assert.Equal((short)2051, Refused(() => HoldPayment(5000, other)));
            Assert.Empty(_state.TryGetOrder(other).PaymentList);
            // The card in a QR code identifies the guest too.
            Assert.Equal("Petrov Ivan ", Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest("1000001", IdentifierType.CARD, other)).CustomerName);
        }
    }
}
