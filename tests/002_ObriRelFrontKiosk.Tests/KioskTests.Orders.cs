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

        private static IDisposable _markedProcessor; // in the plugin's domain
        private static void RegisterMarkedProcessor() => _markedProcessor = Resto.Front.Api.PluginContext.Operations.RegisterChequeTaskProcessor(new Handlers.MarkedProductChequeTaskProcessor());
        private static void UnregisterMarkedProcessor() => _markedProcessor.Dispose();

        /// <summary>The marking plugin's gtins (as 028 sends them) through the host; the cheque of a paid kiosk order prints Water's line with its mark.</summary>
        [Fact]
        public void MarkedProductChequeTaskProcessor_PutsTheMarkOnTheChequeLine()
        {
            byte[] Marks(params object[] data) => System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(new { Params = new { type = "gtins", data }, CorrelationId = Guid.NewGuid() }));
            var module = _f.State.GetExternalOperations().First(o => o.serviceName == "kioskPlugin").licenseModuleId;
            _f.State.CallExternalOperation(module, "kioskPlugin", "getExternalData", Marks(new { productId = Id(204), fiscalTags = new { Gtin = new { Key = 1162, Value = "04600000000011" }, Unit = new { Key = 2108, Value = "0" } } }), "marking");
            _f.Plugin.Domain.DoCallBack(RegisterMarkedProcessor);
            try
            {
                var session = Guid.NewGuid().ToString();
                Submit(session, Dish(204, 1));
                _f.Kiosk.Result("addPayment", new { key = "card", amount = 8000, transactionData = new { CardScheme = "VISA", PrimaryAccountNumber = "4111" } }, session);
                _f.Kiosk.Result("finalize", "L8", session, true);
                Assert.True(SpinWait.SpinUntil(() => _f.State.Messages.ToArray().Any(m => m.Contains("Water 0.5 1 x 80.00 = 80.00") && m.Contains("mark ###1162:04600000000011|||2108:0")), 20000));
            }
            finally
            {
                _f.Plugin.Domain.DoCallBack(UnregisterMarkedProcessor);
                _f.State.CallExternalOperation(module, "kioskPlugin", "getExternalData", Marks(), "marking");
            }
        }
    }
}
