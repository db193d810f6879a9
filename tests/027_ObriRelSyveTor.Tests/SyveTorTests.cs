/*
 * Exercises the SyveTor plugin through a PluginTestSession that hosts SyveTorService and loads the
 * plugin with its config pointed at the session's URL and, if asked, a different private key.
 * Orders come from NewOrder, the kiosk side calls loyalty operations with QR strings of identifier
 * type ID, and closing or storning an order goes through HostState. Reporting to the service
 * happens in the background. The tests therefore poll with Eventually and then read what the
 * service recorded in its Orders, Customers and Received collections.
 */
using System;
using System.Linq;
using System.Reflection;
using FrontHost;
using System.Threading;
using Get.Component.ExternalOperations.Exeptions;
using Get.Component.KioskExternalOperations.Enums;
using Get.Component.KioskExternalOperations.Models.Loyalty.Requests;
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Plugins.Tests;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;
using static Plugins.Tests.PluginTestSession;

namespace ObriRel.SyveTor.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the test's domain plays the kiosk
    /// plugin (010's BrirariaSender); the CloudValidator is the replacement, in-process.
    /// </summary>
    public sealed class SyveTorTests : IDisposable
    {
        private readonly SyveTorService _cloud = new SyveTorService();
        private readonly PluginTestSession _session;
        private readonly HostState _state;
        private readonly Guid _user;

        public SyveTorTests()
        {
            // The session hosts _cloud; Start must be called before any order or operation, since
            // it loads the plugin.
            _session = new PluginTestSession("SyveTor", _cloud);
            (_state, _user) = (_session.State, _session.User);
        }

        public void Dispose() => _session.Dispose();

        /// <summary>
        /// Rewrites the settings taken from syvetor.App.config: the URL becomes the session's, and
        /// the service's own private key can be swapped for another, as the wrong-key test does.
        /// </summary>
        private void Start(string privateKey = SyveTorService.PrivateKey)
            => _session.StartPlugin("ObriRel.SyveTor", settings => settings.Replace("http://127.0.0.1:7627/", _session.BaseUrl).Replace(SyveTorService.PrivateKey, privateKey), from: "syvetor.App.config");

        private Guid NewOrder(params Guid[] products) => _session.NewOrder(products);
        private TResponse Kiosk<TRequest, TResponse>(string operation, TRequest request) => _session.Call<TRequest, TResponse>(operation, request);

        /// <summary>
        /// The QR text is sent as an ID identifier on the given order.
        /// </summary>
        private LoyaltyIdentifyGuestResponse Identify(Guid order, string qr)
            => Kiosk<LoyaltyIdentifyGuestRequest, LoyaltyIdentifyGuestResponse>("loyaltyIdentify", new LoyaltyIdentifyGuestRequest(qr, IdentifierType.ID, order));

        private static void Eventually(Func<bool> condition, int seconds = 40)
        {
            // Checks the condition every 200 ms, and fails with "timed out" once the deadline
            // passes with the condition still false; the default wait is 40 s.
            for (var end = DateTime.Now.AddSeconds(seconds); !condition(); Thread.Sleep(200))
                Assert.True(DateTime.Now < end, "timed out");
        }

        private void PayAndClose(Guid order)
        {
            // Pays the order's whole ResultSum in cash and closes it, without waiting, so callers
            // wait with Eventually for what the plugin sends afterwards.
            _state.AddPayment(_user, order, Cash, _state.TryGetOrder(order).ResultSum);
            _state.PayOrder(_user, order, false);
        }

        [Fact]
        public void Identify_ChecksTheQrInAndAddsTheGiftAtItsDiscountedPrice()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            var response = Identify(order, "SYVE-ANNA");
            Assert.Equal("Anna", response.CustomerName);
            var gift = _state.TryGetOrder(order).ItemList.Single(i => i.Product.Id == Water);
            // The gift is added at its discounted price of 40, and the response's gift and
            // additional info point at that same item and product.
            Assert.Equal(40m, gift.Price);
            Assert.Equal(gift.Id, response.Gifts.Single().ItemId);
            Assert.Equal(Water.ToString(), response.AdditionalInfo.Single().Data);
            Assert.Contains("Anna", _state.TryGetOrder(order).TryGetExternalData("LP_EXT_DATA_CHECKIN"));
            Assert.Contains("\"percent\"", _state.TryGetOrder(order).TryGetExternalData("LP_EXT_DATA_OrderDiscounts"));
            // Takes terminalCurrentTimestamp from the first request with a non-empty posInfo;
            // being within 600 of the current Unix seconds shows it was sent in seconds.
            var sentAt = (long)_cloud.Received.Select(r => r.Json["posInfo"]).First(p => p != null && p.HasValues)["terminalCurrentTimestamp"];
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - sentAt, 0, 600); // seconds since 1970
        }

        [Fact]
        public void CheckApplyAndLogout_TheGiftIsListedThenRemovedWithTheCheckin()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            Assert.False(Kiosk<LoyaltyCheckGuestRequest, LoyaltyCheckGuestResponse>("loyaltyCheck", new LoyaltyCheckGuestRequest(IdentifierType.ID, "SYVE-ANNA", order)).AuthRequiresVerification);
            var gift = Identify(order, "SYVE-ANNA").Gifts.Single();
            var applied = Kiosk<LoyaltyApplyDiscountsAndGiftedProductsRequest, LoyaltyApplyDiscountsAndGiftedProductsResponse>(
                "applyDiscountsAndGiftedProducts", new LoyaltyApplyDiscountsAndGiftedProductsRequest(order, false));
            // The applied gift is the one identification added, still not deleted.
            Assert.Equal(gift.ItemId, applied.GiftedProducts.Single(g => !g.IsDeleted).ItemId);
            Kiosk<LoyaltyCheckOutRequest, LoyaltyCheckOutResponse>("loyaltyLogout", new LoyaltyCheckOutRequest(order));
            // After logout the gift item is gone or marked deleted, and the check-in data is
            // removed from the order.
            Assert.DoesNotContain(_state.TryGetOrder(order).ItemList, i => i.Id == gift.ItemId && !i.Deleted);
            Assert.Null(_state.TryGetOrder(order).TryGetExternalData("LP_EXT_DATA_CHECKIN"));
        }

        [Fact]
        public void ClosedOrder_IsReportedAndEarnsPoints_StornoTakesThemBack()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            Identify(order, "SYVE-ANNA");
            PayAndClose(order); // 470.50 + the gift at 40.00
            // Waits until the service has recorded a reward for this order, keyed by the order id
            // as text.
            Eventually(() => _cloud.Orders[order.ToString()].Reward >= 0);
            Assert.Equal(25, _cloud.Customers["SYVE-ANNA"].Balance);

            // Storno is only done once the plugin has stored its order data, which the refund
            // relies on.
            Eventually(() => _state.TryGetOrder(order).TryGetExternalData("LP_EXT_DATA_ORDER") != null);
            _state.StornoOrder(_user, order);
            Eventually(() => _cloud.Orders[order.ToString()].Refunded);
            Assert.Equal(0, _cloud.Customers["SYVE-ANNA"].Balance);
            // The program deletes the storned order as well: the refund is not sent again.
            var plugin = ((PluginHost)typeof(PluginTestSession).GetField("_host", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_session)).Plugins.Single();
            ((IHostOperationListener)plugin.Side).BeforeDeleteOrder(_state.TryGetOrder(order), _user);
            Assert.Single(_cloud.Received, r => r.Path.Contains("/refund/"));
        }

        [Fact]
        public void AReportTheServiceMissed_IsResentOnTheTimer()
        {
            Start();
            var order = NewOrder(Burger, Cola);
            Identify(order, "SYVE-BORIS");
            // The report made while the service is down must fail and stay queued for the timer.
            _session.ServiceDown();
            PayAndClose(order);
            Thread.Sleep(6000); // the plugin waits 5 s before it sends; the service is down
            _session.ServiceUp();
            // The timer gets up to 45 s after the service returns to resend the report.
            Eventually(() => _cloud.Orders[order.ToString()].Reward >= 0, 45);
            Assert.Equal(23, _cloud.Customers["SYVE-BORIS"].Balance); // 5% of 470.50
        }

        [Fact]
        public void UnknownQr_IsRefusedAndNoCheckinIsKept()
        {
            Start();
            var order = NewOrder(Burger);
            // An unknown QR is refused with a message containing "not known", and no check-in is
            // left on the order.
            Assert.Contains("not known", Assert.Throws<ExternalOperationException>(() => Identify(order, "SYVE-NOBODY")).Message);
            Assert.Null(_state.TryGetOrder(order).TryGetExternalData("LP_EXT_DATA_CHECKIN"));
        }

        [Fact]
        public void WrongPrivateKey_TheServiceRefusesTheToken()
        {
            Start(privateKey: "wrong-key");
            // The service rejects the token signed with the wrong key, the plugin reports that it
            // did not answer, and no order reaches the service.
            Assert.Contains("did not answer", Assert.Throws<ExternalOperationException>(() => Identify(NewOrder(Burger), "SYVE-ANNA")).Message);
            Assert.Empty(_cloud.Orders);
        }
    }
}
