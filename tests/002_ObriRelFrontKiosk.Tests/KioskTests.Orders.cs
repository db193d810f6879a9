using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Xunit;
using static ObriRel.Front.Kiosk.Tests.KioskFixture;

namespace ObriRel.Front.Kiosk.Tests
{
    /// <summary>Part 2: orders and payments of the kiosk (same plugin, same authorized kiosk).</summary>
    public sealed partial class KioskTests
    {
        private static object Dish(int product, decimal amount, string item = null) => new
        {
            productId = Id(product), amount, iikoOrderItemId = item, kioskItemId = Guid.NewGuid(), behaviorFlags = new string[0], groupModifiers = new object[0],
        };

        private static object Basket(params object[] dishes) => new { dishes, packages = new object[0] };

        private JToken Submit(string session, params object[] dishes) => _f.Kiosk.Result("SubmitBasket", Basket(dishes), new { inside = true }, "r1", session, false);

        private static string Item(JToken basket, int product) => (string)basket["basketContent"]["dishes"].First(d => (string)d["productId"] == Id(product))["iikoOrderItemId"];

        private IOrder OrderOf(JToken basket) => _f.State.TryGetOrder((Guid)basket["orderInfo"]["id"]);

        [Fact]
        public void SubmitBasket_CreatesTheKioskOrder_ThenBringsItInLineWithTheBasket()
        {
            var session = Guid.NewGuid().ToString();
            var first = Submit(session, Dish(203, 2), Dish(204, 1));
            var order = OrderOf(first);
            Assert.Equal("Kiosk", order.OriginName);
            Assert.Equal(2 * 120.5m + 80, order.ResultSum);

            var second = Submit(session, Dish(203, 3, Item(first, 203)), Dish(202, 1)); // Water removed, Cola re-amounted, Fries added
            Assert.Equal(first["orderInfo"]["id"], second["orderInfo"]["id"]);
            Assert.Equal(new[] { (Id(202), 1m), (Id(203), 3m) }, second["basketContent"]["dishes"].Select(d => ((string)d["productId"], (decimal)d["amount"])).OrderBy(d => d.Item1));
            Assert.Equal(3 * 120.5m + 150, OrderOf(second).ResultSum);
            _f.Kiosk.Result("finalize", "", session, false); // the kiosk's session ends (unpaid: the order stays open)
            Assert.Equal(OrderStatus.New, OrderOf(second).Status);
        }

        [Fact]
        public void PaymentAndFinalize_PayAndCloseTheOrder_AndFinalizeChecksTheSums()
        {
            var session = Guid.NewGuid().ToString();
            var basket = Submit(session, Dish(204, 2));
            Assert.Equal(-27000, ErrorCode(_f.Kiosk.Call("finalize", "L7", session, true))); // nothing paid yet
            Assert.Equal("OK", (string)_f.Kiosk.Result("addPayment", new { key = "card", amount = 16000, transactionData = new { CardScheme = "VISA", PrimaryAccountNumber = "4111********1111" } }, session));
            var info = _f.Kiosk.Result("finalize", "L7", session, true);
            Assert.Equal((string)basket["orderInfo"]["number"], (string)info["orderNumber"]);
            Assert.True(SpinWait.SpinUntil(() => OrderOf(basket).Status == OrderStatus.Closed, 20000));
            var payment = OrderOf(basket).Payments.Single();
            Assert.Equal(("Kiosk", 160m), (payment.Type.Name, payment.Sum));
        }
    }
}
