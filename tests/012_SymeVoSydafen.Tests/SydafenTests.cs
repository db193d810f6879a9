/*
 * Runs the Sydafen plugin through PluginRun against the SydafenService replacement. Tests drive
 * the host's orders, payments and buttons, then check both the host's order data and what the
 * service recorded. xUnit creates a new instance per test, so each test gets its own PluginRun,
 * host state, temp folder and service host, all released in Dispose. Every test calls Start first.
 * Effects the plugin produces on timers or its own threads are awaited with PluginRun.Until or
 * SpinWait rather than read at once.
 */
using System;
using System.Threading;
using System.Linq;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;
using static SymeVo.Sydafen.Tests.PluginRun;

namespace SymeVo.Sydafen.Tests
{
    /// <summary>
    /// Sydafen (012) as FrontHost starts it, against the Sydafen replacement. Food-x (039) runs the same
    /// paths; its tests cover each job once, the rules below are tested here only.
    /// </summary>
    public sealed class SydafenTests : IDisposable
    {
        /// <summary>
        /// Button opens the plugin's popups on the order screen. Key is the order's external-data
        /// key holding the card as JSON. Pull is the caption of the button that fetches online
        /// order changes.
        /// </summary>
        private const string Button = "Sydafen", Key = "Sydafen card_number", Pull = "Sydafen Plugin: Получить обновления по заказам";
        /// <summary>
        /// Handed to PluginRun, which adds it as a card payment type keyed to the plugin's payment
        /// system if the host data lacks it.
        /// </summary>
        public static readonly Guid Bonus = Guid.Parse("5e2d0000-0000-4000-8000-000000000631");

        /// <summary>
        /// Constructing PluginRun loads host state and payment types but not the plugin; loading
        /// the plugin waits for Start.
        /// </summary>
        private readonly PluginRun _run = new PluginRun("SymeVo.Sydafen.dll", "Sydafen Payment API", Bonus, Button);
        private SydafenService Service => _run.Service;
        private HostState State => _run.State;

        public void Dispose() => _run.Dispose();

        [Fact]
        public void CheckIn_ByPhoneOrCard_AttachesTheHolderAndTheCard_AnUnknownPhoneAttachesNothing()
        {
            _run.Start();
            // CheckedIn answers "0" to the first popup and then gives the identifier, whose prefix
            // chooses how the guest is looked up.
            var order = _run.CheckedIn("phone:+79990000001");
            Assert.Equal("Ivan Petrov", _run.Order(order).ClientList.Single().Name);
            Assert.Equal("1001", (string)JObject.Parse(_run.Order(order).TryGetExternalData(Key))["CardNumber"]);
            var byCard = _run.CheckedIn("barcode:2002");
            Assert.Equal("Olga Sidorova", _run.Order(byCard).ClientList.Single().Name);
            var bySlider = _run.CheckedIn("card:3003");
            Assert.Equal("Petr Ivanov", _run.Order(bySlider).ClientList.Single().Name);
            // A phone the service does not know leaves the order with no client and no card data.
            var unknown = _run.CheckedIn("phone:+70000000000");
            Assert.Empty(_run.Order(unknown).ClientList);
            Assert.Null(_run.Order(unknown).TryGetExternalData(Key));
        }

        [Fact]
        public void Balance_ShowsTheCardsBonuses()
        {
            _run.Start();
            _run.NewOrder(Burger);
            // Answering "1" instead of the check-in "0" picks the balance choice. The message must
            // carry the holder's name, the 300 bonuses and the 5% rate.
            _run.Press(Button, "1", "barcode:3003");
            Assert.Contains(State.Messages, m => m.Contains("Petr Ivanov") && m.Contains("300") && m.Contains("5%"));
        }

        [Fact]
        public void PreBill_DiscountCardGetsItsPercentAsTheFlexibleDiscount_ABonusCardGetsNone()
        {
            _run.Start();
            // Two burgers at 350 each give 700 before the discount.
            var order = _run.CheckedIn("barcode:2002", 2);
            State.BillOrder(_run.User, order);
            _run.Idle();
            Assert.Equal(630m, _run.Order(order).ResultSum); // 700 − 10 %
            var bonus = _run.CheckedIn("barcode:1001");
            State.BillOrder(_run.User, bonus);
            _run.Idle();
            Assert.Equal(350m, _run.Order(bonus).ResultSum);
        }

        [Fact]
        public void PaymentScreen_OfAGuestsOrderIsRefusedUntilThePreBill()
        {
            _run.Start();
            var order = _run.CheckedIn("barcode:1001");
            // The plugin learns of the guest from the order's change event: wait until it refuses.
            Assert.True(SpinWait.SpinUntil(() => { try { State.ShowPaymentScreen(order); State.LeavePaymentScreen(); return false; } catch { return true; } }, 10000));
            Assert.Contains(State.Messages, m => m.Contains("Необходимо распечатать пречек"));
            // After the pre-bill the same screen opens. An order with no guest opens without one.
            State.BillOrder(_run.User, order);
            State.ShowPaymentScreen(order);
            var plain = _run.NewOrder(Burger);
            State.ShowPaymentScreen(plain);
        }

        [Fact]
        public void BonusPayment_IsCutToWhatTheCardAllows_AndTheUseIsReportedWhenTheOrderCloses()
        {
            _run.Start();
            var order = _run.CheckedIn("barcode:1001", 2);
            State.BillOrder(_run.User, order);
            State.AddPayment(_run.User, order, Bonus, 1000);
            _run.Idle();
            Assert.Equal(350m, _run.Order(order).PaymentList.Single().Sum); // half of 700; the card holds 500
            State.AddPayment(_run.User, order, Cash, 350);
            State.PayOrder(_run.User, order, false);
            // Closing the order reports the bonus use, which the service records on card 1001.
            PluginRun.Until(() => Service.ByNumber("1001").Payments.Count == 1);
            // 5 % of 350 is 17.5, and the card is credited 17 of it on top of the 150 left.
            Assert.Equal(500m - 350 + 17, Service.ByNumber("1001").Bonuses); // 5 % of the 350 paid in money
            Assert.Equal(Burger.ToString(), (string)Service.ByNumber("1001").Payments[0]["products"][0]["id"]);
            // The stored order is found by the host order id and must reach FINISHED.
            PluginRun.Until(() => (string)_run.Stored(order)?["status"] == "FINISHED");
            // Reuses card 1001 after this close. The helper zeroes the card's bonuses before
            // paying, so the report is refused.
            _run.RefusedPaymentReportIsShown();
        }

        [Fact]
        public void BonusPayment_WithoutACardIsRemoved()
        {
            _run.Start();
            var order = _run.NewOrder(Burger);
            // No guest was checked in, so there is no card to charge.
            State.AddPayment(_run.User, order, Bonus, 100);
            _run.Idle();
            Assert.Empty(_run.Order(order).PaymentList);
        }

        [Fact]
        public void OrderState_OfAGuestsOrderIsPushedOnChange_AClosedOrderWithoutAGuestGoesAsAnonymous()
        {
            _run.Start();
            var order = _run.CheckedIn("barcode:1001", 2);
            System.Threading.Thread.Sleep(5100); // one push per order in 5 s
            // One cola at 120.5 lifts the 700 of two burgers to 820.5.
            _run.Submit(new EditCommand { Kind = "AddProduct", OrderId = order, ItemId = Guid.NewGuid(), ProductId = Cola, Amount = 1 });
            PluginRun.Until(() => (decimal?)_run.Stored(order)?["resultSum"] == 820.5m);
            Assert.Equal("79990000001", (string)_run.Stored(order)["customer"]["phone"]);
            var plain = _run.NewOrder(Burger);
            State.AddPayment(_run.User, plain, Cash, 350);
            State.PayOrder(_run.User, plain, false);
            PluginRun.Until(() => (string)_run.Stored(plain)?["status"] == "FINISHED");
            // An order closed without a guest is stored under a fixed anonymous customer, whose
            // phone is checked here.
            Assert.Equal("79876543210", (string)_run.Stored(plain)["customer"]["phone"]);
        }

        [Fact]
        public void OrderState_ALaterPushCarriesTheNewSum()
        {
            _run.Start();
            var order = _run.CheckedIn("barcode:1001", 2);
            // Each pass adds one cola at 120.5, so 700 becomes 820.5 and then 941. The pause
            // before each pass keeps to the push limit, so the later sum is sent as well.
            foreach (var sum in new[] { 820.5m, 941m })
            {
                System.Threading.Thread.Sleep(5100); // one push per order in 5 s
                _run.Submit(new EditCommand { Kind = "AddProduct", OrderId = order, ItemId = Guid.NewGuid(), ProductId = Cola, Amount = 1 });
                PluginRun.Until(() => (decimal?)_run.Stored(order)?["resultSum"] == sum);
            }
        }

        /// <summary>
        /// A prepaid online order for a table: two burgers at 350 for 700. The tests poll the
        /// returned object for the id and status the plugin reports back.
        /// </summary>
        private JObject WebOrder(string table = "1") => Service.AddNewOrder(JObject.FromObject(new
        {
            tableId = table, customer = new { id = 11, name = "Ivan", phone = "79990000001" },
            items = new[] { new { productId = Burger.ToString(), amount = 2, price = 350 } },
            paymentType = "PREPAY", payStatus = "PAID_BY_CLIENT", status = "CREATED", discountSum = 0, bonusSum = 0, resultSum = 700
        }));

        [Fact]
        public void OnlineOrders_ArePulledAndMadeInTheHost_ThenAcceptedAfterTheKitchenPrint_AndCancelled()
        {
            _run.Start();
            var web = WebOrder();
            _run.Press(Pull);
            PluginRun.Until(() => Guid.TryParse((string)web["id"], out _));
            var order = _run.Order(Guid.Parse((string)web["id"]));
            Assert.Equal(700m, order.ResultSum);
            // The guest's name gets the table number appended.
            Assert.Contains(order.GuestList, g => g.Name == "Ivan (Стол №1)");
            Assert.Equal(700m, order.PaymentList.Single().Sum);

            // Printing to the kitchen is what moves the online order to ACCEPTED.
            State.PrintOrder(_run.User, order.Id);
            PluginRun.Until(() => (string)web["status"] == "ACCEPTED");

            // The change is matched by idServer and picked up on the next pull. The cancel then
            // shows as a marker on the guest's name.
            Service.QueueChange(new JObject { ["idServer"] = web["idServer"], ["status"] = "CANCELED" });
            _run.Press(Pull);
            PluginRun.Until(() => _run.Order(order.Id).GuestList.Any(g => g.Name.Contains("(ЗАКАЗ ОТМЕНЕН)")));
        }

        [Fact]
        public void OnlineOrderChange_KeepsAnUnchangedLineOfTwo_AndAddsTheNewLine()
        {
            _run.Start();
            var web = WebOrder();
            _run.Press(Pull);
            PluginRun.Until(() => Guid.TryParse((string)web["id"], out _));
            var id = Guid.Parse((string)web["id"]);
            var burger = _run.Order(id).ItemList.Single().Id;
            // Waits until the plugin has reported the host line ids, so the cloned items refer to
            // the burger line by its host id.
            PluginRun.Until(() => (string)web["items"]?[0]?["id"] == burger.ToString());
            var items = (JArray)web["items"].DeepClone();
            items.Add(new JObject { ["productId"] = Cola.ToString(), ["amount"] = 1, ["price"] = 120.5 });
            // A product missing from the menu is skipped, so only two live lines remain: the
            // burger and the cola.
            items.Add(new JObject { ["productId"] = Guid.NewGuid().ToString(), ["amount"] = 1, ["price"] = 99 }); // not on the till's menu
            Service.QueueChange(new JObject { ["idServer"] = web["idServer"], ["items"] = items });
            _run.Press(Pull);
            PluginRun.Until(() => _run.Order(id).ItemList.Count(i => !i.Deleted) == 2);
            // The burger line keeps its id and amount 2 instead of being deleted and added again.
            Assert.Contains(_run.Order(id).ItemList, i => i.Id == burger && !i.Deleted && i.Amount == 2);
        }

        [Fact]
        public void OnlineDelivery_IsMadeOnTheDefaultStreetWithTheGuestsAddress_OneWithoutAName_IsRefused()
        {
            _run.Start();
            var web = _run.WebDelivery();
            // A delivery with an empty name, which must be refused with a message while the named
            // one goes through.
            _run.WebDelivery("");
            _run.Press(Pull);
            PluginRun.Until(() => Guid.TryParse((string)web["id"], out _));
            var order = Assert.IsAssignableFrom<IDeliveryOrder>(_run.Order(Guid.Parse((string)web["id"])));
            // The street is the placeholder default, and the guest's address text goes into
            // AdditionalInfo.
            Assert.Equal("----------", order.Address.Street.Name);
            Assert.Equal("ул. Тверская, 7", order.Address.AdditionalInfo);
            Assert.Equal(700m, _run.Order(order.Id).ResultSum);
            Assert.Contains(State.Messages, m => m.Contains("не указано имя клиента"));
        }

        [Fact]
        public void AtStart_AStoredOrderTheFrontNoLongerHas_IsSentAsCancelled()
        {
            _run.Start();
            var web = _run.WebDelivery();
            _run.Press(Pull);
            PluginRun.Until(() => Guid.TryParse((string)web["id"], out _));
            // newHost reloads host data from file, which drops the pulled order. At its next start
            // the plugin must report that order as cancelled.
            _run.Restart(newHost: true);
            PluginRun.Until(() => (string)web["status"] == "CANCELED");
        }

        [Fact]
        public void StopList_ChangesAreSent_AndTheMenuIsUploadedAtStart()
        {
            _run.Start();
            PluginRun.Until(() => Service.Menu.Count == State.Data.Products.Count);
            // A remaining amount of 0 puts cola on the stop list. Setting it back to null lifts
            // the limit, and cola is sent as allowed again.
            State.SetRemainingAmount(Cola, 0);
            _run.Idle();
            PluginRun.Until(() => Service.StopList.Any(p => (string)p["id"] == Cola.ToString() && !(bool)p["allowedForSale"]));
            State.SetRemainingAmount(Cola, null);
            _run.Idle();
            PluginRun.Until(() => Service.StopList.Any(p => (string)p["id"] == Cola.ToString() && (bool)p["allowedForSale"]));
        }

        [Fact]
        public void AWrongToken_ShowsTheTokenMessage()
        {
            // Replaces the token value in the copied config. Start accepts a plugin that then
            // never reports a successful start.
            _run.Start("<value>sydafen-token</value>", "<value>wrong</value>");
            _run.NewOrder(Burger);
            // The balance request goes out with the wrong token, and the resulting message must
            // name the token.
            _run.Press(Button, "1", "barcode:1001");
            Assert.Contains(State.Messages, m => m.Contains("Проверьте корректность токена"));
        }
    }
}
