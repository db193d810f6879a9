/*
 * Drives kiosk baskets, payments and finalization through the fixture's shared, authorized kiosk
 * connection and checks the orders the host then holds. Dish and Basket build the anonymous
 * request objects and Submit sends them under a session id. Item and OrderOf read back the line
 * ids and the host order, so a later submit in the same session can edit that same order. Each
 * test starts its own session with a fresh Guid and ends it with finalize, paid or unpaid, so the
 * kiosk can start its next one. The marking test also runs code inside the plugin's AppDomain and
 * restores that state in finally.
 */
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
        /// <summary>
        /// Passing an existing iikoOrderItemId makes the submit edit that order line, while null
        /// asks for a new one. Every call gets a fresh kioskItemId, a null size stays null, and
        /// each modifier becomes one unit in group Id(104).
        /// </summary>
        internal static object Dish(int product, decimal amount, string item = null, int? size = null, params int[] modifiers) => new
        {
            productId = Id(product), amount, iikoOrderItemId = item, kioskItemId = Guid.NewGuid(), behaviorFlags = new string[0], size = size.HasValue ? Id(size.Value) : null,
            groupModifiers = modifiers.Select(m => new { groupId = Id(104), productId = Id(m), amount = 1 }),
        };

        internal static object Basket(params object[] dishes) => new { dishes, packages = new object[0] };

        private JToken Submit(string session, params object[] dishes) => Submit(_f.Kiosk, session, Basket(dishes));

        /// <summary>
        /// Uses First, so a basket without the product throws InvalidOperationException rather than
        /// returning null.
        /// </summary>
        internal static string Item(JToken basket, int product) => (string)basket["basketContent"]["dishes"].First(d => (string)d["productId"] == Id(product))["iikoOrderItemId"];

        private IOrder OrderOf(JToken basket) => OrderOf(_f, basket);

        [Fact]
        public void SubmitBasket_CreatesTheKioskOrder_ThenBringsItInLineWithTheBasket()
        {
            var session = Guid.NewGuid().ToString();
            var first = Submit(session, Dish(203, 2), Dish(204, 1));
            var order = OrderOf(first);
            Assert.Equal("Kiosk", order.OriginName);
            // Two Colas at 120.50 and one Water at 80 give 321.00.
            Assert.Equal(2 * 120.5m + 80, order.ResultSum);

            var second = Submit(session, Dish(203, 3, Item(first, 203)), Dish(202, 1)); // Water removed, Cola re-amounted, Fries added
            // A second submit in the same session edits the existing order instead of creating a
            // new one.
            Assert.Equal(first["orderInfo"]["id"], second["orderInfo"]["id"]);
            // Sorted by product id so the check does not depend on the order of the answer's
            // dishes.
            Assert.Equal(new[] { (Id(202), 1m), (Id(203), 3m) }, second["basketContent"]["dishes"].Select(d => ((string)d["productId"], (decimal)d["amount"])).OrderBy(d => d.Item1));
            // 3 × 120.50 + 150 = 511.50, which also shows that Water's line no longer counts.
            Assert.Equal(3 * 120.5m + 150, OrderOf(second).ResultSum);
            _f.Kiosk.Result("finalize", "", session, false); // the kiosk's session ends (unpaid: the order stays open)
            Assert.Equal(OrderStatus.New, OrderOf(second).Status);
        }

        [Fact]
        public void PaymentAndFinalize_PayAndCloseTheOrder_AndFinalizeChecksTheSums()
        {
            var session = Guid.NewGuid().ToString();
            var basket = Submit(session, Dish(204, 2));
            // The same finalize call succeeds further down, once addPayment has paid the order.
            Assert.Equal(-27000, ErrorCode(_f.Kiosk.Call("finalize", "L7", session, true))); // nothing paid yet
            // The amount is in minor units: 16000 pays 160.00, the price of two Waters at 80.
            Assert.Equal("OK", (string)_f.Kiosk.Result("addPayment", new { key = "card", amount = 16000, transactionData = new { CardScheme = "VISA", PrimaryAccountNumber = "4111********1111" } }, session));
            var info = _f.Kiosk.Result("finalize", "L7", session, true);
            Assert.Equal((string)basket["orderInfo"]["number"], (string)info["orderNumber"]);
            // The order closes after finalize returns, so its status is polled for up to 20
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => OrderOf(basket).Status == OrderStatus.Closed, 20000));
            var payment = OrderOf(basket).Payments.Single();
            // The card payment is booked under the payment type named Kiosk, with 16000 minor
            // units becoming 160.
            Assert.Equal(("Kiosk", 160m), (payment.Type.Name, payment.Sum));
        }

        /// <summary>
        /// Skips deleted lines so replaced items do not count. The cast throws InvalidCastException
        /// if a live item is not a product item, and sorting by id makes the tuples comparable with
        /// a fixed expected array.
        /// </summary>
        internal static (string, decimal)[] Lines(IOrder order) => order.Items.Where(i => !i.Deleted).Cast<IOrderProductItem>().Select(i => (i.Product.Id.ToString(), i.Amount)).OrderBy(l => l.Item1).ToArray();

        /// <summary>An empty basket holds the default delivery product (plugin setting) at no charge, not shown to the kiosk; the first dish replaces it.</summary>
        [Fact]
        public void SubmitBasket_EmptyBasket_HoldsTheDefaultDeliveryProductUntilDishesCome()
        {
            var session = Guid.NewGuid().ToString();
            var empty = _f.Kiosk.Result("SubmitBasket", Basket(), new { inside = true }, "r1", session, false);
            Assert.Equal(new[] { (Id(201), 1m) }, Lines(OrderOf(empty)));
            Assert.Equal(0m, OrderOf(empty).ResultSum);
            Assert.Empty(empty["basketContent"]["dishes"]);
            // After one Water is submitted, the zero-priced placeholder line is gone and Water is
            // the only live line.
            Assert.Equal(new[] { (Id(204), 1m) }, Lines(OrderOf(Submit(session, Dish(204, 1)))));
            End(session);
        }

        /// <summary>Burger's group modifiers from the kiosk: Cheese on the new line (and in the answer), then Bacon in its place.</summary>
        [Fact]
        public void SubmitBasket_GroupModifiersOfALine_FollowTheBasket()
        {
            // Single throws unless the order has exactly one item, so this helper fits only
            // single-line baskets.
            Guid[] Modifiers(JToken basket) => ((IOrderProductItem)OrderOf(basket).Items.Single()).AssignedModifiers.Where(m => !m.Deleted).Select(m => m.Product.Id).ToArray();
            var session = Guid.NewGuid().ToString();
            // Burger with size Id(311) and the single group modifier Id(211).
            var first = Submit(session, Dish(201, 1, null, 311, 211));
            Assert.Equal(new[] { Guid.Parse(Id(211)) }, Modifiers(first));
            Assert.Equal(Id(211), (string)first["basketContent"]["dishes"].Single()["groupModifiers"].Single()["productId"]);
            var sum = OrderOf(first).ResultSum;
            // Reusing the first line's id swaps the modifier on the same Burger line instead of
            // adding a second line.
            var second = Submit(session, Dish(201, 1, Item(first, 201), 311, 212));
            Assert.Equal(new[] { Guid.Parse(Id(212)) }, Modifiers(second));
            // The total rises by 20, which the assertion ties to Id(212) costing 60 and Id(211)
            // costing 40 on this line.
            Assert.Equal(sum + 60 - 40, OrderOf(second).ResultSum);
            End(session);
        }

        /// <summary>
        /// Static fields are per AppDomain, so the handle set by RegisterMarkedProcessor lives in
        /// the plugin domain's copy while this domain's copy stays null. Both methods must
        /// therefore run through DoCallBack.
        /// </summary>
        private static IDisposable _markedProcessor; // in the plugin's domain
        private static void RegisterMarkedProcessor() => _markedProcessor = Resto.Front.Api.PluginContext.Operations.RegisterChequeTaskProcessor(new Handlers.MarkedProductChequeTaskProcessor());
        private static void UnregisterMarkedProcessor() => _markedProcessor.Dispose();

        /// <summary>The marking plugin's gtins (as 028 sends them) through the host; the cheque of a paid kiosk order prints Water's line with its mark.</summary>
        [Fact]
        public void MarkedProductChequeTaskProcessor_PutsTheMarkOnTheChequeLine()
        {
            // Serializes a gtins request with a fresh CorrelationId. The finally block calls it
            // with no data after the test.
            byte[] Marks(params object[] data) => System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(new { Params = new { type = "gtins", data }, CorrelationId = Guid.NewGuid() }));
            // First throws if the host lists no external operation of kioskPlugin.
            var module = _f.State.GetExternalOperations().First(o => o.serviceName == "kioskPlugin").licenseModuleId;
            // Gives Water (Id(204)) the fiscal tags whose key:value pairs the printed mark must
            // show.
            _f.State.CallExternalOperation(module, "kioskPlugin", "getExternalData", Marks(new { productId = Id(204), fiscalTags = new { Gtin = new { Key = 1162, Value = "04600000000011" }, Unit = new { Key = 2108, Value = "0" } } }), "marking");
            // Registered only after the gtins have been sent, and undone in finally so that other
            // tests in the class print cheques without it.
            _f.Plugin.Domain.DoCallBack(RegisterMarkedProcessor);
            try
            {
                var session = Guid.NewGuid().ToString();
                Submit(session, Dish(204, 1));
                _f.Kiosk.Result("addPayment", new { key = "card", amount = 8000, transactionData = new { CardScheme = "VISA", PrimaryAccountNumber = "4111" } }, session);
                // Finalize with the order paid at 80.00 (8000 minor units) leads to the cheque.
                _f.Kiosk.Result("finalize", "L8", session, true);
                // Printing comes after finalize returns, so the host's messages are polled for up
                // to 20 seconds for Water's line and the mark built from the tags sent above.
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
