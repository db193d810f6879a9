using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Xunit;
using static ObriRel.Front.Kiosk.Tests.KioskFixture;
using static ObriRel.Front.Kiosk.Tests.KioskTests;

namespace ObriRel.Front.Kiosk.Tests
{
    /// <summary>
    /// The kiosk plugin started (a second start) with settings read at its start: the combo Lunch in the hub menu, automatic
    /// dishes in the general settings (a Cookie for every order, Ketchup for every Burger, Bacon per line of the Burger's
    /// scale), GenerateRandomOrderNumber on and the host setting cleared (null: the kiosk reaches the loopback port).
    /// </summary>
    public sealed class KioskBasketFixture : KioskFixture
    {
        protected override void StartOtherPlugins()
        {
            PostMenu(combo: true);
            PostHierarchy(drinks: true, combos: true);
            PostGeneralSettings(
                new { id = 1, type = 1, addingDishId = Id(205), amount = 1, inside = true },
                new { id = 2, type = 2, dishId = Id(201), addingDishId = Id(213), amount = 1, forEveryDish = true, inside = true },
                new { id = 3, type = 3, scaleId = Id(301), addingDishId = Id(212), amount = 1, forEveryDish = false, inside = true });
            ChangeKioskSettings(settings => { settings["GenerateRandomOrderNumber"] = true; settings["WebSocketServerHost"] = JValue.CreateNull(); });
            using (var web = new WebClient { Encoding = Encoding.UTF8 }) // the hub's Burger lists a simple-modifier group (Sauces) before its extras
            {
                web.Headers["X-Api-Key"] = "key";
                var menu = JObject.Parse(web.DownloadString(Menu.BaseUrl + $"api/v1/menu?organizationId={Org}&name=main"));
                menu["modifierGroups"] = JArray.FromObject(new object[] { new { id = Id(106), name = "Sauces", metaInfo = "{\"isSimple\":true}" }, new { id = Id(104), name = "Burger extras" } });
                menu["products"].First(p => (string)p["id"] == Id(201))["productStructure"]["modifierGroups"] = JArray.FromObject(new[] { new { modifierGroupId = Id(106), max = 1 }, new { modifierGroupId = Id(104), max = 2 } });
                web.Headers["X-Api-Key"] = "key";
                web.Headers["Content-Type"] = "application/json";
                web.UploadString(Menu.BaseUrl + "api/v1/menu", JsonConvert.SerializeObject(new { organizationId = Org, name = "main", menu }));
            }
        }
    }

    /// <summary>Baskets with a combo, automatic dishes and random order numbers (settings of the fixture's start).</summary>
    public sealed class KioskBasketTests : IClassFixture<KioskBasketFixture>
    {
        private readonly KioskBasketFixture _f;
        public KioskBasketTests(KioskBasketFixture fixture) => _f = fixture;

        /// <summary>
        /// The menu's combo as the kiosk reads it from the directory: the basket's package becomes the order's combo over its
        /// group items (name, price and action of the menu); doubled in the next basket; sent to the kitchen, its drink changed
        /// while the till has no removal type without write-off is refused and the combo stays; then dropped with its items.
        /// </summary>
        [Fact]
        public void SubmitBasket_APackageOfTheMenu_IsTheOrdersCombo_UntilTheBasketDropsIt()
        {
            Assert.Equal(new[] { Id(111), Id(112) }, _f.Kiosk.Result("GetDirectory")["dishPackages"].Single()["groups"].Select(g => (string)g["id"]));
            var session = Guid.NewGuid().ToString();
            var lunch = new { id = Id(250), amount = 1, kioskItemId = Guid.NewGuid(), groups = new[] { new { id = Id(111), dish = Dish(201, 1, size: 311) }, new { id = Id(112), dish = Dish(203, 1) } } };
            var basket = Submit(_f.Kiosk, session, new { dishes = new[] { Dish(204, 1) }, packages = new[] { lunch } });

            var order = OrderOf(_f, basket);
            var combo = order.Combos.Single();
            Assert.Equal(("Lunch", 400m, Guid.Parse(Id(601)), 1), (combo.Name, combo.Price, combo.SourceActionId, combo.Amount));
            Assert.Equal(new[] { (Id(111), Id(201)), (Id(112), Id(203)) },
                combo.OrderRootItemsByGroups.Select(g => (g.Key.ToString(), ((IOrderProductItem)order.Items.Single(i => i.Id == g.Value)).Product.Id.ToString())).OrderBy(g => g.Item1));
            var answered = basket["basketContent"]["packages"].Single();
            Assert.Equal((Id(250), combo.Id.ToString(), lunch.kioskItemId.ToString()), ((string)answered["id"], (string)answered["iikoOrderItemId"], (string)answered["kioskItemId"]));
            Assert.Equal(new[] { Id(201), Id(203) }, answered["groups"].Select(g => (string)g["dish"]["productId"]).OrderBy(i => i));
            Assert.Equal(Id(204), (string)basket["basketContent"]["dishes"].Single()["productId"]);

            answered["amount"] = 2;
            var twice = Submit(_f.Kiosk, session, new { dishes = basket["basketContent"]["dishes"], packages = new[] { answered } });
            Assert.Equal(2, OrderOf(_f, twice).Combos.Single().Amount);
            Assert.Equal(new[] { (Id(201), 2m), (Id(203), 2m), (Id(204), 1m), (Id(205), 1m) }, Lines(OrderOf(_f, twice)));

            _f.State.PrintServiceCheque(_f.State.Data.Users[0].Id, OrderOf(_f, twice).Id);
            var removalTypes = _f.State.Data.RemovalTypes.ToList();
            _f.State.Data.RemovalTypes.RemoveAll(r => r.WriteoffType == WriteoffType.None);
            var water = twice["basketContent"]["packages"].Single().DeepClone();
            water["groups"].Single(g => (string)g["id"] == Id(112))["dish"] = JObject.FromObject(Dish(204, 2));
            var refused = _f.Kiosk.Call("SubmitBasket", new { dishes = twice["basketContent"]["dishes"], packages = new[] { water } }, new { inside = true }, "r1", session, false);
            _f.State.Data.RemovalTypes.AddRange(removalTypes.Except(_f.State.Data.RemovalTypes));
            Assert.Equal(-27000, ErrorCode(refused));
            Assert.Equal(2, OrderOf(_f, twice).Combos.Single().Amount);

            var dropped = Submit(_f.Kiosk, session, Basket(Dish(204, 1, Item(basket, 204))));
            Assert.Empty(OrderOf(_f, dropped).Combos);
            Assert.Equal(new[] { (Id(204), 1m), (Id(205), 1m) }, Lines(OrderOf(_f, dropped)));
            End(_f.Kiosk, session);
        }

        /// <summary>The automatic dishes join the order (not the kiosk's answer); those bound to the Burger leave with it, the order's Cookie stays.</summary>
        [Fact]
        public void SubmitBasket_AddsTheAutomaticDishesOfTheSettings_ForOrderForDishForScale()
        {
            var session = Guid.NewGuid().ToString();
            var first = Submit(_f.Kiosk, session, Basket(Dish(201, 2, size: 311)));
            Assert.Equal(new[] { (Id(201), 2m), (Id(205), 1m), (Id(212), 1m), (Id(213), 2m) }, Lines(OrderOf(_f, first)));
            Assert.Equal(Id(201), (string)first["basketContent"]["dishes"].Single()["productId"]);
            var second = Submit(_f.Kiosk, session, Basket(Dish(204, 1)));
            Assert.Equal(new[] { (Id(204), 1m), (Id(205), 1m) }, Lines(OrderOf(_f, second)));
            End(_f.Kiosk, session);
        }

        /// <summary>The kiosk gets a letter-and-number order number, finalize returns it, and the paid order carries it as its external number.</summary>
        [Fact]
        public void RandomOrderNumber_IsTheKiosksNumber_AndTheOrdersExternalNumber()
        {
            var session = Guid.NewGuid().ToString();
            var basket = Submit(_f.Kiosk, session, Basket(Dish(204, 1)));
            var number = (string)basket["orderInfo"]["number"];
            Assert.Matches("^[A-NP-Y][1-9][0-9]?$", number);
            _f.Kiosk.Result("addPayment", new { key = "card", amount = 8000, transactionData = new { CardScheme = "VISA", PrimaryAccountNumber = "4111" } }, session);
            Assert.Equal(number, (string)_f.Kiosk.Result("finalize", "L9", session, true)["orderNumber"]);
            Assert.True(SpinWait.SpinUntil(() => OrderOf(_f, basket).Status == OrderStatus.Closed, 20000));
            Assert.StartsWith(number + " | ", OrderOf(_f, basket).ExternalNumber);
        }

        /// <summary>A simple-modifier group before the Burger's group of extras in the hub menu: the Burger stays in the directory with its extras.</summary>
        [Fact]
        public void Directory_SimpleModifierGroupListedFirst_KeepsTheDishAndItsGroupModifiers()
        {
            var burger = _f.Kiosk.Result("GetDirectory")["dishes"].Single(d => (string)d["id"] == Id(201));
            Assert.Contains(Id(104), burger["groupModifiers"].Select(g => (string)g["groupId"]));
        }

        private static IDisposable _markedProcessor; // in the plugin's domain
        private static void RegisterMarkedProcessor() => _markedProcessor = Resto.Front.Api.PluginContext.Operations.RegisterChequeTaskProcessor(new Handlers.MarkedProductChequeTaskProcessor());
        private static void UnregisterMarkedProcessor() => _markedProcessor.Dispose();

        /// <summary>Two kegs of Water on tap (two marking entries of one product): each of the cheque's two Water lines carries its own keg's mark.</summary>
        [Fact]
        public void Cheque_TwoLinesOfOneMarkedProduct_TakeTheirOwnMarkingEntries()
        {
            object Keg(string cis) => new { productId = Id(204), cis, volume = 1, fiscalTags = new { Gtin = new { Key = 1162, Value = "04600000000011" }, Unit = new { Key = 2108, Value = "41" } } };
            byte[] Marks(params object[] data) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Params = new { type = "gtins", data }, CorrelationId = Guid.NewGuid() }));
            var module = _f.State.GetExternalOperations().First(o => o.serviceName == "kioskPlugin").licenseModuleId;
            _f.State.CallExternalOperation(module, "kioskPlugin", "getExternalData", Marks(Keg("KEG1"), Keg("KEG2")), "marking");
            _f.Plugin.Domain.DoCallBack(RegisterMarkedProcessor);
            try
            {
                var session = Guid.NewGuid().ToString();
                Submit(_f.Kiosk, session, Basket(Dish(204, 1), Dish(204, 1)));
                _f.Kiosk.Result("addPayment", new { key = "card", amount = 16000, transactionData = new { CardScheme = "VISA", PrimaryAccountNumber = "4111" } }, session);
                _f.Kiosk.Result("finalize", "L7", session, true);
                Assert.True(SpinWait.SpinUntil(() => new[] { "KEG1", "KEG2" }.All(keg => _f.State.Messages.ToArray().Any(m => m.Contains("Water 0.5") && m.Contains($"mark {keg}###1162:04600000000011"))), 20000));
            }
            finally
            {
                _f.Plugin.Domain.DoCallBack(UnregisterMarkedProcessor);
                _f.State.CallExternalOperation(module, "kioskPlugin", "getExternalData", Marks(), "marking");
            }
        }
    }
}
