using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Get.Component.KioskExternalOperations.Enums;
using Resto.Front.Api.Data.Orders;
using Xunit;
using static ObriRel.Front.Kiosk.Tests.KioskFixture;
using static ObriRel.Front.Kiosk.Tests.KioskTests;

namespace ObriRel.Front.Kiosk.Tests
{
    /// <summary>
    /// The kiosk reaching the loyalty (PremiumBonus), SBP (NewPay) and storage-cell plugins through the host's external
    /// operations, each plugin in its own domain of the one host (PluginsFixture).
    /// </summary>
    public sealed class KioskPluginTests : IClassFixture<PluginsFixture>, IDisposable
    {
        private const string Ivan = "79990000001", Provider = "PremiumBonus";
        private readonly PluginsFixture _f;
        private readonly KioskClient _kiosk;

        /// <summary>Each test is a kiosk of its own (a connection keeps its session until finalize).</summary>
        public KioskPluginTests(PluginsFixture fixture)
        {
            _f = fixture;
            _kiosk = _f.Connect();
            _f.Plugin.Domain.DoCallBack(AuthorizeLastConnection);
        }

        public void Dispose() => _kiosk.Dispose();

        /// <summary>A new kiosk session with an order of Burger and Cola (470.50).</summary>
        private (string session, Guid order) Order()
        {
            var session = Guid.NewGuid().ToString();
            var basket = Submit(_kiosk, session, Basket(Dish(201, 1), Dish(203, 1)));
            return (session, (Guid)basket["orderInfo"]["id"]);
        }

        private IOrder OrderOf(Guid id) => _f.State.TryGetOrder(id);
        private decimal Paid(Guid order, int type) => OrderOf(order).Payments.Where(p => p.Type.Id == Guid.Parse(Id(type))).Sum(p => p.Sum);
        private JToken Identify(string session, string phone = Ivan) => _kiosk.Result("loyaltyIdentify", Provider, phone, "PHONE", session);

        /// <summary>The guest identified pays 200 of 470.50 with bonuses and the rest by SBP QR, paid in the bank's app.</summary>
        private void PayWithBonusesAndSbp(string session, Guid order)
        {
            Assert.False((bool)_kiosk.Result("loyaltyCheck", Provider, "PHONE", Ivan, session)["authRequiresVerification"]);
            var guest = Identify(session);
            Assert.Equal(("Petrov Ivan ", Provider), ((string)guest["customerName"], (string)guest["loyaltyProvider"]));

            // "loyalty" is the provider of the kiosk's settings: half of 470.50 may be paid with bonuses.
            Assert.Equal(23500, (int)_kiosk.Result("holdAuth", "", "", "loyalty", session)["maxSum"]);
            Assert.Equal(20000, (int)_kiosk.Result("holdPayment", (string)guest["customerId"], 20000, "loyalty", session, "")["approvedSum"]);
            Assert.Equal(200m, Paid(order, 603));
            Assert.Equal(200m, _f.Bonuses.Purchases.Values.Last().WrittenOff);

            // The QR is of the rest; paid in the bank's app, the SBP payment is booked on the order and leaves its refund entry.
            var qr = _kiosk.Result("holdAuth", "", "", PluginsFixture.Sbp, session);
            Assert.Equal(27050, (int)qr["maxSum"]);
            Assert.Equal(("Image", 270.50m), ((string)qr["additionalInfo"]["DataType"], _f.Bank.Operations.Values.Last().Cost));
            Assert.True(_f.Bank.Pay(_f.Bank.Operations.Keys.Last()));
            Assert.Equal(27050, (int)_kiosk.Result("holdPayment", "", 27050, PluginsFixture.Sbp, session, "")["approvedSum"]);
            Assert.Equal(270.50m, Paid(order, 612));
            _f.Plugin.Domain.SetData("order", order);
            _f.Plugin.Domain.DoCallBack(ReadRefundEntry);
            Assert.Equal(27050, (int)_f.Plugin.Domain.GetData("refund"));
        }

        private static void ReadRefundEntry()
        {
            var domain = AppDomain.CurrentDomain;
            domain.SetData("refund", FenvoDexPlugin.KioskOrderCache.TryGetById((Guid)domain.GetData("order"), out var entry) ? entry.KioskRefundData.Payments["Card"] : 0);
        }

        [Fact]
        public void GuestPaysPartWithBonuses_RestBySbpQr_AndFinalizePrintsTheStorageCell()
        {
            var (session, order) = Order();
            PayWithBonusesAndSbp(session, order);
            var info = _kiosk.Result("finalize", "L1", session, true);
            Assert.Matches("^Ячейка № [0-9], шкаф № 3$", (string)info["additionalPrintInfo"].Single()["Data"]);
            Assert.True(SpinWait.SpinUntil(() => OrderOf(order).Status == OrderStatus.Closed, 20000));
        }

        [Fact]
        public void DeliveryOrderAfterPayment_TheHeldPaymentsFollowTheNewOrder()
        {
            GeneralSettings(deliveryOrderAfterPayment: true);
            try
            {
                var (session, order) = Order();
                PayWithBonusesAndSbp(session, order);
                var number = (string)_kiosk.Result("finalize", "L2", session, true)["orderNumber"];
                var recreated = _f.State.GetOrders().Single(o => o.Number.ToString() == number);
                Assert.NotEqual(order, recreated.Id);
                Assert.Equal((200m, 270.50m), (Paid(recreated.Id, 603), Paid(recreated.Id, 612)));
                Assert.True(SpinWait.SpinUntil(() => OrderOf(recreated.Id).Status == OrderStatus.Closed, 20000));
            }
            finally
            {
                GeneralSettings(deliveryOrderAfterPayment: false);
            }
        }

        /// <summary>
        /// The back office's general setting as the plugin holds it (the cashier's "reload settings" would take it from the
        /// storage, but the third load of the storage hangs: GeneralSettingsLoader leaves its responses open).
        /// </summary>
        private void GeneralSettings(bool deliveryOrderAfterPayment)
        {
            _f.Plugin.Domain.SetData("delivery", deliveryOrderAfterPayment);
            _f.Plugin.Domain.DoCallBack(SetDeliveryOrderAfterPayment);
        }

        private static void SetDeliveryOrderAfterPayment()
            => FenvoDexPlugin.GeneralSettings.CreateDeliveryOrderAfterPayment = (bool)AppDomain.CurrentDomain.GetData("delivery");

        [Fact]
        public void NewGuest_IsNotFound_ThenRegistersWithTheSmsCode()
        {
            const string phone = "79991112244";
            var (session, _) = Order();
            Assert.Equal(2201, ErrorCode(_kiosk.Call("loyaltyCheck", Provider, "PHONE", phone, session)));
            Assert.Equal(nameof(VerificationType.Sms), (string)_kiosk.Result("loyaltyRequestCode", session, Provider, "PHONE", phone, "Register")["codeType"]);
            var code = _f.Bonuses.Codes[phone];
            Assert.Equal(2302, ErrorCode(_kiosk.Call("loyaltyVerifyCode", session, Provider, "PHONE", phone, code == "1000" ? "1001" : "1000")));
            Assert.Equal("OK", (string)_kiosk.Result("loyaltyVerifyCode", session, Provider, "PHONE", phone, code));
            Assert.Equal("OK", (string)_kiosk.Result("loyaltyRegister", session, Provider, "PHONE", phone, new { guestName = "Anna" }));
            Assert.Equal("Anna", _f.Bonuses.Buyers[phone].Name);
            Assert.Equal(0, (decimal)Identify(session, phone)["wallet"]["balance"]);
        }

        [Fact]
        public void CancelPayment_GivesTheBonusesBack_ThenTheGuestLogsOut()
        {
            var (session, order) = Order();
            var customer = (string)Identify(session)["customerId"];
            var balance = _f.Bonuses.Buyers[Ivan].Balance;
            _kiosk.Result("holdPayment", customer, 10000, "loyalty", session, "");
            Assert.Equal(100m, Paid(order, 603));
            Assert.Equal("OK", (string)_kiosk.Result("cancelPayment", "loyalty", session));
            Assert.Equal((balance, 0m), (_f.Bonuses.Buyers[Ivan].Balance, Paid(order, 603)));
            Assert.Equal(3001, ErrorCode(_kiosk.Call("cancelPayment", "loyalty", session))); // nothing held any more
            Assert.Equal("OK", (string)_kiosk.Result("loyaltyLogout", session, Provider));
        }

        [Fact]
        public void Refusals_OfTheKiosk_AndOfThePlugins()
        {
            var (session, order) = Order();
            // The kiosk's own rules: bonuses only for an identified guest, a positive sum, no default phone.
            Assert.Contains("identifyGuest", (string)_kiosk.Call("holdAuth", "", "", "loyalty", session)["error"]["message"]);
            Assert.Equal(3001, ErrorCode(_kiosk.Call("holdPayment", "", 0, "loyalty", session, "")));
            Assert.Equal(3001, ErrorCode(_kiosk.Call("loyaltyIdentify", Provider, "+78000000000", "PHONE", session)));
            // The plugins' refusals reach the kiosk with their codes: a blocked guest; an SBP payment without a QR.
            Assert.Equal(2201, ErrorCode(_kiosk.Call("loyaltyIdentify", Provider, "79990000002", "PHONE", session)));
            Assert.Equal(2041, ErrorCode(_kiosk.Call("holdPayment", "", 100, PluginsFixture.Sbp, session, "")));
            Assert.Empty(OrderOf(order).Payments);
            // PremiumBonus offers neither coupons nor offers.
            Assert.Equal(3001, ErrorCode(_kiosk.Call("addCoupon", "coupon", "C1", session)));
            Assert.Contains("selectOffers", (string)_kiosk.Call("selectOffers", session, new object[0])["error"]["message"]);
        }
    }
}
