/*
 * Runs the FensaRix plugin through PluginTestSession against the FensaRixService replacement, with
 * the test standing in for the kiosk. Operations such as identify, holdAuth, holdPayment and
 * cancelPayment are called through the host. Results are checked on the host's order and on the
 * service's guests, purchases and received requests. The constructor registers the bonus payment
 * type, writes the order-type tokens and starts the plugin on the session's URL. It then
 * initializes the plugin as the kiosk and opens a two-burger order that every test works on.
 */
using System;
using System.Linq;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Resto.Front.Api.Data.Orders;
using Plugins.Tests;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;
using static Plugins.Tests.PluginTestSession;

namespace SymeVo.FensaRix.Tests
{
    /// <summary>
    /// The plugin as FrontHost starts it, against the FensaRix replacement; the test plays the kiosk
    /// plugin, calling the plugin's operations through the host with 010's sender.
    /// </summary>
    public sealed class FensaRixTests : IDisposable
    {
        /// <summary>
        /// Service names the plugin for the session and its calls. Key is both the bonus type's
        /// payment-system key and the key passed to the hold calls. The phone constant is the known
        /// guest's key into the service's guests.
        /// </summary>
        private const string Service = "FensaRix", Key = "FensaRix FenvoDex", Ivan = "79990000001";
        private static readonly Guid Kiosk = Guid.Parse("5e2d0000-0000-4000-8000-000000000606");
        private static readonly Guid Bonus = Guid.Parse("5e2d0000-0000-4000-8000-0000000006f1");

        private readonly FensaRixService _api = new FensaRixService();
        private readonly PluginTestSession _session;
        private readonly HostState _state;
        private readonly Guid _user;
        private readonly Guid _orderId;

        public FensaRixTests()
        {
            _session = new PluginTestSession(Service, _api);
            (_state, _user) = (_session.State, _session.User);
            // Bonus is the type that holdAuth reports and under which held bonuses appear on the
            // order.
            _session.AddPaymentType(Bonus, "FensaRix", Key);
            // The tokens of the order types, as the installer puts them in the plugin's configs directory.
            _session.WriteConfig("SymeVo.FensaRix", "tokensConfig.json",
                "{ \"5e2d0000-0000-4000-8000-000000000701\": \"fensarix-common\", \"5e2d0000-0000-4000-8000-000000000702\": \"fensarix-delivery\" }");
            // The plugin's configured service address is swapped for the session's own URL before
            // start.
            _session.StartPlugin("SymeVo.FensaRix", settings => settings.Replace("http://127.0.0.1:9014/", _session.BaseUrl));
            // Initialization comes before any other operation and declares the kiosk with its id.
            Call<InitializeExternalPluginRequest, InitializeExternalPluginResponse>("initializeExternalPlugin", new InitializeExternalPluginRequest(new Version(1, 0, 0, 0), new Version(2, 0, 0, 0), "Kiosk", Kiosk));
            _orderId = _session.NewOrder(Burger, 2);
        }

        public void Dispose() => _session.Dispose();

        private void Submit(params EditCommand[] commands) => _session.Submit(commands);
        private TResponse Call<TRequest, TResponse>(string operation, TRequest request) => _session.Call<TRequest, TResponse>(operation, request);

        /// <summary>
        /// Asserts that the call throws and yields the error code.
        /// </summary>
        private short? Refused(Action call) => Assert.Throws<ExternalOperationException>(call).Code;
        private Order Order => _state.TryGetOrder(_orderId);
        private decimal Balance => _api.Guests[Ivan].Balance;

        /// <summary>
        /// The default is the known phone written with separators and a leading 8, and identify
        /// must still find the same guest.
        /// </summary>
        private LoyaltyIdentifyGuestResponse Identify(string phone = "8 (999) 000-00-01")
            => Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(phone, IdentifierType.PHONE, _orderId));

        /// <summary>
        /// Sums are in hundredths, so 20000 puts 200 on the order; each call carries a fresh Guid.
        /// </summary>
        private LoyaltyHoldPaymentResponse HoldPayment(int sum)
            => Call<LoyaltyHoldPaymentRequest, LoyaltyHoldPaymentResponse>("holdPayment", new LoyaltyHoldPaymentRequest(null, _orderId, sum, null, Guid.NewGuid(), Key));

        private void Wait() => Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));

        [Fact]
        public void StartRegisters_MenuButtonUploadsProducts()
        {
            // The registration made at start carries the organization id from the host data.
            Assert.Equal("5e2d0000-0000-4000-8000-000000000510", (string)_api.Registrations.Single()["OrganizationId"]);
            _state.PressButton(_state.GetButtons().Single(b => b.Caption.StartsWith("FensaRix")).Id);
            Wait();
            Assert.Contains(_api.ProductUploads.Single()["Products"], p => (string)p["ProductName"] == "Burger");
        }

        [Fact]
        public void GuestIdentified_PaysWithBonuses_OrderCloses()
        {
            // Known to the service, not yet a local client: found; an unknown phone is refused.
            Assert.False(Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.PHONE, Ivan, _orderId)).AuthRequiresVerification);
            // The known phone passes the check without verification, while an unknown one is
            // refused with 2201.
            Assert.Equal((short)2201, Refused(() => Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.PHONE, "79990000009", _orderId))));
            var guest = Identify();
            // The name arrives exactly as the service builds it, trailing space included.
            Assert.Equal((500, "Petrov Ivan "), ((int)guest.WalletToReturn.Balance, guest.CustomerName));
            Assert.Equal(Guid.Parse(guest.CustomerId), Order.ClientList.Single().Id);
            Assert.False(Call<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.PHONE, Ivan, _orderId)).AuthRequiresVerification);

            // 700 of order: half may be paid with bonuses, 500 bonuses are there.
            var auth = Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest(null, null, Key, _orderId));
            // In hundredths, the cap of 35000 is half the 700 order and the 50000 points are the
            // 500 bonuses.
            Assert.Equal((35000, 50000, Bonus), (auth.MaxSum, auth.Points, auth.PaymentTypeId));
            Assert.Equal(20000, HoldPayment(20000).ApprovedSum);
            Assert.Equal(500 - 200 + 25, Balance); // 5 % of the 500 paid otherwise is credited
            Assert.Equal(200m, Order.PaymentList.Single(p => p.TypeInfo.Id == Bonus).Sum);

            // The bonus payment type accepts the payment: the purchase data is found on the order.
            _state.AddPayment(_user, _orderId, Cash, 500);
            // Cash of 500 plus 200 in bonuses covers the 700.
            _state.PayOrder(_user, _orderId, true);
            Wait();
            Assert.Equal(OrderStatus.Closed, Order.Status);
            Assert.Equal("OK", Call<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>("loyaltyLogout", new LoyaltyCheckOutRequest(_orderId)).Status);
        }

        [Fact]
        public void CancelledPaymentGivesTheBonusesBack_Once()
        {
            Identify();
            HoldPayment(10000);
            // Cancelling the 10000 hold returns its 100 bonuses, restoring 500, and takes the
            // bonus payment off the order.
            Assert.Equal("OK", Call<LoyaltyCancelPaymentRequest, LoyaltyCancelPaymentResponse>("cancelPayment", new LoyaltyCancelPaymentRequest(_orderId, null)).Status);
            Assert.Equal(500m, Balance);
            Assert.DoesNotContain(Order.PaymentList, p => p.TypeInfo.Id == Bonus);
            // Deleting the order afterwards sends no second return.
            _state.DeleteOrder(_user, _orderId);
            Wait();
            // Counts the requests the replacement received, by path.
            Assert.Single(_api.Received, r => r.Path.StartsWith("/ReturnOrder/"));
        }

        [Fact]
        public void DeletedOrderCancelsThePurchase()
        {
            Identify();
            HoldPayment(10000);
            // Deleting the order with the hold still in place returns the purchase on its own.
            _state.DeleteOrder(_user, _orderId);
            Wait();
            Assert.Equal(500m, Balance);
            Assert.True(_api.Purchases[_orderId.ToString()].Returned);
        }

        [Fact]
        public void PurchaseAndPaymentMoveToTheNewOrder()
        {
            Identify();
            HoldPayment(10000);
            var newOrder = Guid.NewGuid();
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = newOrder });
            // orderChanged names the old order and then the new one. The 10000 hold becomes a 100
            // payment on the new order, and the purchase data leaves the old one.
            var moved = Call<LoyaltyOrderChangedRequest, LoyaltyOrderChangedResponse>("orderChanged", new LoyaltyOrderChangedRequest(_orderId, newOrder, Guid.NewGuid(), Key));
            Assert.Equal(10000, moved.ApprovedSum);
            Assert.Equal(100m, _state.TryGetOrder(newOrder).PaymentList.Single(p => p.TypeInfo.Id == Bonus).Sum);
            Assert.Null(Order.TryGetExternalData(FensaRixPlugin.ExternalDataPurchase));
            Assert.NotNull(_state.TryGetOrder(newOrder).TryGetExternalData(FensaRixPlugin.ExternalDataPurchase));
        }

        [Fact]
        public void Refusals()
        {
            // An unknown guest; an order without a guest has nothing to hold.
            Assert.Equal((short)2201, Refused(() => Identify("79995550000")));
            // Before identify the order has no guest, so holdAuth is refused.
            Assert.Equal((short)2041, Refused(() => Call<LoyaltyHoldAuthRequest, LoyaltyHoldAuthResponse>("holdAuth", new LoyaltyHoldAuthRequest(null, null, Key, _orderId))));
            Identify();
            // More than half of the order: the service refuses, nothing is paid.
            Assert.Contains("exceeds", Assert.Throws<ExternalOperationException>(() => HoldPayment(40000)).Message);
            // 40000 is 400, above the 350 cap, so neither the order nor the balance changes.
            Assert.Empty(Order.PaymentList);
            Assert.Equal(500m, Balance);
            // Without the purchase data the bonus payment type refuses to pay.
            _state.AddPayment(_user, _orderId, Bonus, 700);
            // The bonus payment was added straight in the host, bypassing holdPayment, so there is
            // no purchase data. Paying throws and the order must stay open.
            Assert.ThrowsAny<Exception>(() => _state.PayOrder(_user, _orderId, true));
            Wait();
            Assert.NotEqual(OrderStatus.Closed, Order.Status);
        }

        [Fact]
        public void OrderTypeWithoutToken_IsRefused()
        {
            var pickup = Guid.NewGuid();
            // The order type set here is neither of the two ids in tokensConfig.json, so identify
            // on this order finds no token.
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = pickup }, new EditCommand { Kind = "SetOrderType", OrderId = pickup, RefId = Guid.Parse("5e2d0000-0000-4000-8000-000000000703") });
            Assert.Contains("Token not found", Assert.Throws<ExternalOperationException>(() =>
                Call<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(Ivan, IdentifierType.PHONE, pickup))).Message);
        }
    }
}
