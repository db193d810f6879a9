/*
 * Drives the PremiumBonus loyalty plugin as the kiosk does, against an in-process replacement of
 * the bonus service that keeps buyers, sent codes, purchases and received requests. xUnit builds a
 * new instance for each test, so every test gets its own session, plugin start and two-burger
 * order (700 in all), and Dispose tears them down. Sums sent to and returned by the kiosk
 * operations are in kopecks, while balances and order payments are in roubles: holdPayment(20000)
 * spends 200 bonuses. The tests cover identification, registration by SMS code, paying and
 * cancelling with bonuses, moving a purchase to another order, and the service's refusals.
 */
using System;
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

namespace ObriRel.PremiumBonus.Tests
{
    /// <summary>
    /// The plugin as FrontHost starts it, against the PremiumBonus replacement; the test plays the
    /// kiosk plugin, calling the plugin's operations through the host with 010's sender.
    /// </summary>
    public sealed class PremiumBonusTests : IDisposable
    {
        private const string Service = "PremiumBonus", Ivan = "79990000001";
        private static readonly Guid Bonus = Guid.Parse("5e2d0000-0000-4000-8000-000000000603");

        private readonly PremiumBonusService _api = new PremiumBonusService();
        private readonly PluginTestSession _session;
        private readonly HostState _state;
        private readonly Guid _user;
        private readonly Guid _orderId;

        public PremiumBonusTests()
        {
            _session = new PluginTestSession(Service, _api);
            (_state, _user) = (_session.State, _session.User);
            // The plugin's settings are rewritten so its default loopback address points at this
            // session's BaseUrl.
            _session.StartPlugin("ObriRel.PremiumBonus", settings => settings.Replace("http://127.0.0.1:9044/", _session.BaseUrl));
            _orderId = _session.NewOrder(Burger, 2);
        }

        public void Dispose() => _session.Dispose();

        private void Submit(params EditCommand[] commands) => _session.Submit(commands);
        private TResponse Call<TRequest, TResponse>(string operation, TRequest request) => _session.Call<TRequest, TResponse>(operation, request);

        /// <summary>
        /// Refused requires exactly ExternalOperationException and returns its Code, which the
        /// tests compare with the plugin's error codes.
        /// </summary>
        private short? Refused(Action call) => Assert.Throws<ExternalOperationException>(call).Code;

        /// <summary>
        /// Re-read from the host state on each access, so every check sees the current payments,
        /// clients and status.
        /// </summary>
        private Order Order => _state.TryGetOrder(_orderId);
        private decimal Balance => _api.Buyers[Ivan].Balance;

        /// <summary>
        /// The default phone is formatted differently from the Ivan digits, yet Balance reads the
        /// buyer stored under those digits, so identification has to reach the same buyer.
        /// </summary>
        private LoyaltyIdentifyGuestResponse Identify(string phone = "8 (999) 000-00-01")
            => Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(phone, IdentifierType.PHONE, _orderId));

        /// <summary>
        /// Each hold uses a fresh Guid; sum is in kopecks, so 20000 means 200 bonuses.
        /// </summary>
        private LoyaltyHoldPaymentResponse HoldPayment(int sum)
            => Call<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>("holdPayment", new LoyaltyHoldPaymentRequest(null, _orderId, sum, null, Guid.NewGuid(), "Premium Bonus Kiosk"));

        private LoyaltyCancelPaymentResponse CancelPayment(Guid orderId)
            => Call<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse>("cancelPayment", new LoyaltyCancelPaymentRequest(orderId, null));

        [Fact]
        public void GuestIdentified_HoldsAndPaysWithBonuses_OrderCloses()
        {
            Assert.False(Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.PHONE, "+7 999 000-00-01", _orderId)).AuthRequiresVerification);

            var guest = Identify();
            Assert.Equal("Petrov Ivan ", guest.CustomerName);
            Assert.Equal(500, guest.WalletToReturn.Balance);
            // Identification attaches the guest to the order as its only client, under the id the
            // service returned.
            Assert.Equal(Guid.Parse(guest.CustomerId), Order.ClientList.Single().Id);

            // 700 of order: half may be paid with bonuses; 500 bonuses are there.
            var auth = Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest(null, null, "Premium Bonus Kiosk", _orderId));
            // Half of the 700 order may be paid with bonuses, so MaxSum is 35000 kopecks; the 500
            // available bonuses are reported as 50000.
            Assert.Equal((35000, 50000, Bonus), (auth.MaxSum, auth.Points, auth.PaymentTypeId));

            Assert.Equal(20000, HoldPayment(20000).ApprovedSum);
            Assert.Equal(500 - 200 + 25, Balance); // 5 % of the 500 paid otherwise is credited
            Assert.Equal(200m, Order.PaymentList.Single(p => p.TypeInfo.Id == Bonus).Sum);

            // The remaining 500 is paid in cash, so the order closes without a further bonus
            // purchase.
            _state.AddPayment(_user, _orderId, Cash, 500);
            _state.PayOrder(_user, _orderId, true);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Equal(Resto.Front.Api.Data.Orders.OrderStatus.Closed, Order.Status);
            Assert.Single(_api.Purchases); // no second purchase at closing
            Assert.Equal("OK", Call<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>("loyaltyLogout", new LoyaltyCheckOutRequest(_orderId)).Status);
        }

        [Fact]
        public void NewGuestRegistersWithTheSmsCode()
        {
            const string phone = "79991112233";
            // An unknown phone is refused with code 2201 until the guest registers.
            Assert.Equal((short)2201, Refused(() => Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.PHONE, phone, _orderId))));

            // The code is requested in the 8-prefixed form: 79991112233 becomes 89991112233.
            var sent = Call<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse>("loyaltyRequestCode", new LoyaltyRequestCodeRequest(_orderId, Service, IdentifierType.PHONE, "8" + phone.Substring(1), TargetAction.Register));
            Assert.Equal(VerificationType.Sms, sent.CodeType);
            var code = _api.Codes[phone];
            // The wrong code is chosen so it always differs from the sent one: 1001 when the sent
            // code is 1000, otherwise 1000; the refusal code is 2302.
            Assert.Equal((short)2302, Refused(() => Call<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>("loyaltyVerifyCode", new LoyaltyVerifyCodeRequest(_orderId, phone, code == "1000" ? "1001" : "1000"))));
            Call<LoyaltyVerifyCodeRequest, LoyaltyVerifyCodeResponse>("loyaltyVerifyCode", new LoyaltyVerifyCodeRequest(_orderId, phone, code));
            Call<LoyaltyRegisterGuestRequest, LoyaltyRegisterGuestResponse>("loyaltyRegister", new LoyaltyRegisterGuestRequest("+" + phone, "Anna", IdentifierType.PHONE, _orderId));

            Assert.Equal("Anna", _api.Buyers[phone].Name);
            // A newly registered guest starts with a zero balance.
            Assert.Equal(0, Identify(phone).WalletToReturn.Balance);
        }

        [Fact]
        public void CancelledPaymentGivesTheBonusesBack_AndLeavesTheOrder()
        {
            Identify();
            HoldPayment(10000);
            Assert.Equal("OK", CancelPayment(_orderId).Status);
            // Cancelling restores the full 500, which undoes both the 100 spent and any credit
            // made for the hold.
            Assert.Equal(500m, Balance);
            Assert.DoesNotContain(Order.PaymentList, p => p.TypeInfo.Id == Bonus);
        }

        [Fact]
        public void PurchaseAndPaymentMoveToTheNewOrder_AndAreCancelledWithIt()
        {
            Identify();
            HoldPayment(10000);
            var newOrder = Guid.NewGuid();
            // The target order is created empty; the moved payment is booked on it as 100.
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = newOrder });
            var moved = Call<LoyaltyOrderChangedRequest, LoyaltyOrderChangedResponse>("orderChanged", new LoyaltyOrderChangedRequest(_orderId, newOrder, Guid.NewGuid(), "Premium Bonus Kiosk"));
            Assert.Equal(10000, moved.ApprovedSum);
            Assert.Equal(100m, _state.TryGetOrder(newOrder).PaymentList.Single(p => p.TypeInfo.Id == Bonus).Sum);
            // The purchase's external data leaves the old order and is attached to the new one, so
            // deleting the new order cancels the purchase.
            Assert.Null(Order.TryGetExternalData(PremiumBonusPlugin.ExternalDataPurchase));
            Assert.NotNull(_state.TryGetOrder(newOrder).TryGetExternalData(PremiumBonusPlugin.ExternalDataPurchase));
            // the moved purchase is cancelled with the new order
            _state.DeleteOrder(_user, newOrder);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            Assert.Equal(500m, Balance);
        }

        [Fact]
        public void OrderClosedWithoutBonusesRegistersThePurchase_DeletedOrderCancelsIt()
        {
            Identify();
            _state.AddPayment(_user, _orderId, Cash, 700);
            _state.PayOrder(_user, _orderId, false);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // Paying the whole 700 in cash credits 5 %, 35, so the balance becomes 535.
            Assert.Equal(535m, Balance);

            var second = Guid.NewGuid();
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = second },
                new EditCommand { Kind = "AddProduct", OrderId = second, ItemId = Guid.NewGuid(), ProductId = Burger, Amount = 1 });
            Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(Ivan, IdentifierType.PHONE, second));
            Call<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>("holdPayment", new LoyaltyHoldPaymentRequest(null, second, 10000, null, Guid.NewGuid(), "Premium Bonus Kiosk"));
            // On the one-burger order (350), 100 bonuses are spent and 12 credited for the 250
            // paid otherwise.
            Assert.Equal(535m - 100 + 12, Balance);
            _state.DeleteOrder(_user, second);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            // Deleting the order cancels its purchase and brings the balance back to 535.
            Assert.Equal(535m, Balance);
            Assert.True(_api.Purchases.Values.Last().Cancelled);
        }

        [Fact]
        public void WeighedLineIsSentWithItsFractionalQuantity()
        {
            var order = _session.NewOrder(Burger, 0.5m);
            Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(Ivan, IdentifierType.PHONE, order));
            Call<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>("holdPayment", new LoyaltyHoldPaymentRequest(null, order, 5000, null, Guid.NewGuid(), "Premium Bonus Kiosk"));
            // The half-portion line must reach the service's purchase request as quantity 0.5 in
            // the first item, not as a rounded whole quantity.
            Assert.Equal(0.5m, (decimal)_api.Received.Last(r => r.Path.EndsWith("purchase")).Json["items"][0]["quantity"]);
        }

        [Fact]
        public void Refusals()
        {
            // A blocked guest is not found; an order without a guest has nothing to hold.
            Assert.Equal((short)2201, Refused(() => Identify("79990000002")));
            // Before identification the order has no guest, so holdAuth is refused with code 2041.
            Assert.Equal((short)2041, Refused(() => Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest(null, null, "Premium Bonus Kiosk", _orderId))));
            Identify();
            // More than the allowed half of the order: the service refuses, nothing is paid.
            Assert.Contains("exceeds", Assert.Throws<ExternalOperationException>(() => HoldPayment(40000)).Message);
            Assert.Empty(Order.PaymentList);
            Assert.Equal(500m, Balance);
            // Only registration codes are sent.
            Assert.Throws<ExternalOperationException>(() => Call<LoyaltyRequestCodeRequest, LoyaltyRequestCodeResponse>("loyaltyRequestCode", new LoyaltyRequestCodeRequest(_orderId, Service, IdentifierType.PHONE, Ivan, TargetAction.Auth)));
        }
    }
}
