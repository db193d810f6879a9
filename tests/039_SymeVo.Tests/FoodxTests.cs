/*
 * Tests a Food-x payment plugin through PluginRun, which loads the named assembly with its payment
 * name, bonus payment type and button, and exposes the SydafenService replacement and the host
 * state. Each test calls Start first. It then drives orders either through the host (check-in,
 * billing, payments, paying, printing) or through web orders and changes queued on the service,
 * and waits for the outcome with PluginRun.Until or Idle. The checks read both sides: the host's
 * orders and messages, and what the service recorded for cards, stored order states, the menu and
 * the stop list. Burger, Cola and Cash come from the static PluginRun import.
 */
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Host;
using SymeVo.Sydafen.Tests;
using Xunit;
using static SymeVo.Sydafen.Tests.PluginRun;

namespace SymeVo.Taldero.Tests
{
    /// <summary>
    /// Food-x (039) as FrontHost starts it, against the same replacement as Sydafen (012): one test per job;
    /// the rules both plugins share are tested in the Sydafen tests.
    /// </summary>
    public sealed class FoodxTests : IDisposable
    {
        /// <summary>
        /// Button is the caption of the plugin's button, Key is the external-data key under which
        /// the card is kept on the order, and Pull is the caption of the button that fetches web
        /// orders and their changes.
        /// </summary>
        private const string Button = "Food-x", Key = "Food-x card_number", Pull = "Food-x Plugin: Получить обновления по заказам";
        /// <summary>
        /// Passed to PluginRun as the bonus payment type and used again by AddPayment in the
        /// payment test.
        /// </summary>
        private static readonly Guid Bonus = Guid.Parse("5e2d0000-0000-4000-8000-000000000632");

        private readonly PluginRun _run = new PluginRun("SymeVo.Taldero.dll", "Food-x Payment API", Bonus, Button);
        private SydafenService Service => _run.Service;
        private HostState State => _run.State;

        public void Dispose() => _run.Dispose();

        [Fact]
        public void CheckIn_AttachesTheHolderAndTheCard()
        {
            _run.Start();
            // CheckedIn takes the guest identifier in kind:value form; the holder then shows in
            // the order's client list, and card number 1001 in the JSON stored under Key.
            var order = _run.CheckedIn("phone:+79990000001");
            Assert.Equal("Ivan Petrov", _run.Order(order).ClientList.Single().Name);
            Assert.Equal("1001", (string)JObject.Parse(_run.Order(order).TryGetExternalData(Key))["CardNumber"]);
        }

        [Fact]
        public void Balance_ShowsTheCardsBonuses()
        {
            _run.Start();
            _run.NewOrder(Burger);
            // The press consumes the answers "1" and "barcode:1001", and the balance appears as a
            // message that names the holder and the amount 500.
            _run.Press(Button, "1", "barcode:1001");
            Assert.Contains(State.Messages, m => m.Contains("Ivan Petrov") && m.Contains("500"));
        }

        [Fact]
        public void PreBill_GivesTheCardsDiscount_AndThePaymentScreenWaitsForIt()
        {
            _run.Start();
            var order = _run.CheckedIn("barcode:2002", 2);
            // The plugin learns of the guest from the order's change event: wait until it refuses.
            Assert.True(SpinWait.SpinUntil(() => { try { State.ShowPaymentScreen(order); State.LeavePaymentScreen(); return false; } catch { return true; } }, 10000));
            // Billing only after the plugin has taken the guest lets the card's discount apply,
            // leaving a result sum of 630.
            State.BillOrder(_run.User, order);
            _run.Idle();
            Assert.Equal(630m, _run.Order(order).ResultSum);
            // After billing, the payment screen opens without throwing, unlike during the wait
            // above.
            State.ShowPaymentScreen(order);
        }

        [Fact]
        public void BonusPayment_IsCapped_AndReportedAtClose()
        {
            _run.Start();
            var order = _run.CheckedIn("barcode:1001", 2);
            State.BillOrder(_run.User, order);
            // A bonus payment of 1000 is asked for and the plugin caps it at 350; the cash payment
            // of 350 then pays the rest of the order.
            State.AddPayment(_run.User, order, Bonus, 1000);
            _run.Idle();
            Assert.Equal(350m, _run.Order(order).PaymentList.Single().Sum);
            State.AddPayment(_run.User, order, Cash, 350);
            State.PayOrder(_run.User, order, false);
            // The close is reported to the service asynchronously, so the test waits for the
            // card's one payment before reading it. The card showed 500 bonuses in the balance
            // test and holds 167 afterwards.
            PluginRun.Until(() => Service.ByNumber("1001").Payments.Count == 1);
            Assert.Equal(167m, Service.ByNumber("1001").Bonuses);
            Assert.Equal(Burger.ToString(), (string)Service.ByNumber("1001").Payments[0]["products"][0]["id"]);
            _run.RefusedPaymentReportIsShown();
        }

        [Fact]
        public void OrderState_IsPushed_AndAnAnonymousClosedOrderIsSent()
        {
            _run.Start();
            var order = _run.CheckedIn("barcode:1001", 2);
            System.Threading.Thread.Sleep(5100); // one push per order in 5 s
            // The edit is submitted after the wait, so it falls outside the throttle window and
            // gets its own push; the stored resultSum then becomes 820.5.
            _run.Submit(new EditCommand { Kind = "AddProduct", OrderId = order, ItemId = Guid.NewGuid(), ProductId = Cola, Amount = 1 });
            PluginRun.Until(() => (decimal?)_run.Stored(order)?["resultSum"] == 820.5m);
            // An order with no guest, paid in cash, must still reach the service with status
            // FINISHED.
            var plain = _run.NewOrder(Burger);
            State.AddPayment(_run.User, plain, Cash, 350);
            State.PayOrder(_run.User, plain, false);
            PluginRun.Until(() => (string)_run.Stored(plain)?["status"] == "FINISHED");
        }

        [Fact]
        public void OnlineOrders_ArePulledAndMade_AcceptedAfterTheKitchenPrint_AndCancelled()
        {
            _run.Start();
            // The web order is queued on the service side; its id becomes a Guid only once the
            // plugin has pulled it and made the host order, which is what the Until waits for.
            var web = Service.AddNewOrder(JObject.FromObject(new
            {
                tableId = "1", customer = new { id = 11, name = "Ivan", phone = "79990000001" },
                items = new[] { new { productId = Burger.ToString(), amount = 2, price = 350 } },
                paymentType = "AFTER_PAY", payStatus = "NOT_PAID", status = "CREATED", discountSum = 0, bonusSum = 0, resultSum = 700
            }));
            _run.Press(Pull);
            PluginRun.Until(() => Guid.TryParse((string)web["id"], out _));
            var order = Guid.Parse((string)web["id"]);
            Assert.Equal(700m, _run.Order(order).ResultSum);
            // Printing the order is what moves the web status to ACCEPTED.
            State.PrintOrder(_run.User, order);
            PluginRun.Until(() => (string)web["status"] == "ACCEPTED");
            // The cancel is queued as a change keyed by idServer and is applied on the next pull,
            // where it shows as a guest whose name carries the cancel text.
            Service.QueueChange(new JObject { ["idServer"] = web["idServer"], ["status"] = "CANCELED" });
            _run.Press(Pull);
            PluginRun.Until(() => _run.Order(order).GuestList.Any(g => g.Name.Contains("ОТМЕНЕН")));
        }

        [Fact]
        public void OnlineOrderEdit_KeepsTheSyncedLine_AndAddsASecondLineOfTheSameProduct()
        {
            _run.Start();
            var web = Service.AddNewOrder(JObject.FromObject(new
            {
                tableId = "1", customer = new { id = 11, name = "Ivan", phone = "79990000001" },
                items = new[] { new { productId = Burger.ToString(), amount = 2, price = 350 } },
                paymentType = "AFTER_PAY", payStatus = "NOT_PAID", status = "CREATED", discountSum = 0, bonusSum = 0, resultSum = 700
            }));
            _run.Press(Pull);
            // Both the order id and its first line's id must be written back before the change
            // below can refer to that line.
            PluginRun.Until(() => Guid.TryParse((string)web["id"], out _) && Guid.TryParse((string)web["items"][0]["id"], out _));
            var order = Guid.Parse((string)web["id"]);
            var line = Guid.Parse((string)web["items"][0]["id"]);
            // The new item list keeps the synced first line as cloned, adds a second burger line
            // and a line of an unknown product. After the pull two undeleted product lines remain
            // and the original line id is one of them, so the unknown product adds no line.
            Service.QueueChange(new JObject { ["idServer"] = web["idServer"], ["items"] = new JArray(web["items"][0].DeepClone(),
                JObject.FromObject(new { productId = Burger.ToString(), amount = 1, price = 350 }), JObject.FromObject(new { productId = Guid.NewGuid().ToString(), amount = 1, price = 99 })) });
            _run.Press(Pull);
            PluginRun.Until(() => _run.Order(order).Items.OfType<Resto.Front.Api.Data.Orders.IOrderProductItem>().Count(i => !i.Deleted) == 2);
            Assert.Contains(_run.Order(order).Items, i => i.Id == line && !i.Deleted);
        }

        [Fact]
        public void OnlineDelivery_IsMadeOnTheDefaultStreetWithTheGuestsAddress()
        {
            _run.Start();
            // WebDelivery queues a delivery; the order is made on the street named by dashes and
            // keeps the guest's address as additional info.
            var web = _run.WebDelivery();
            _run.Press(Pull);
            PluginRun.Until(() => Guid.TryParse((string)web["id"], out _));
            var order = Assert.IsAssignableFrom<Resto.Front.Api.Data.Orders.IDeliveryOrder>(_run.Order(Guid.Parse((string)web["id"])));
            Assert.Equal("----------", order.Address.Street.Name);
            Assert.Equal("ул. Тверская, 7", order.Address.AdditionalInfo);
        }

        [Fact]
        public void StopList_AndMenu_AreSent()
        {
            _run.Start();
            // The menu counts as sent once it has as many entries as the host has products;
            // setting Cola's remaining amount to 0 must then list it as not allowed for sale.
            PluginRun.Until(() => Service.Menu.Count == State.Data.Products.Count);
            State.SetRemainingAmount(Cola, 0);
            PluginRun.Until(() => Service.StopList.Any(p => (string)p["id"] == Cola.ToString() && !(bool)p["allowedForSale"]));
        }
    }
}
