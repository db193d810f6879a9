/*
 * Tests the BravaTec plugin through one shared Env fixture. A single host state, plugin, gateway
 * service (wallets, gift cards, loyalty transactions) and ERP service (employees, sales) live for
 * the whole class, so balances, sales and messages carry over from test to test. For that reason,
 * tests read a baseline, such as a balance or Sales.Count, before acting and compare against it.
 * Cashier actions are queued answers followed by a button press or payment, and each helper waits
 * for the host to go idle. Sales reach the ERP in the background, so tests spin until its count
 * grows.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using FrontHost;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace Get.Plugins.BravaTec.Tests
{
    /// <summary>The plugin started as FrontHost starts it, with the gateway and the ERP replacements on free loopback ports.</summary>
    public sealed class Env : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "bt-" + Guid.NewGuid().ToString("N"));
        public readonly HostState State = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.BravaTec.json"));
        /// <summary>
        /// Each service starts on its own free loopback port; the config rewrite below points the
        /// plugin at them.
        /// </summary>
        public readonly RemoteServiceHost Gateway = RemoteServiceHost.Start("bravatec"), Erp = RemoteServiceHost.Start("bravatec-erp");
        /// <summary>
        /// Port for the plugin's waiter server, written into the config and probed by the Start
        /// test.
        /// </summary>
        public readonly int WaiterPort = RemoteServiceHost.FreePort();
        public readonly PluginHost Host;

        public Env()
        {
            State.Output = TextWriter.Null;
            Directory.CreateDirectory(Dir);
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Get.Plugins.BravaTec.dll");
            var config = Path.Combine(Dir, "plugin.config");
            // Replaces the gateway address, the ERP address and the waiter port value in a copy of
            // the shipped config.
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:9361/", Gateway.BaseUrl)
                .Replace("http://127.0.0.1:9362/", Erp.BaseUrl).Replace("<value>9363<", $"<value>{WaiterPort}<"));
            Host = new PluginHost(State, Dir);
            Host.Load(plugin, config);
            // Logs in and waits, so every test starts with a user in the session.
            State.LogIn("1111");
            State.WaitIdle(TimeSpan.FromSeconds(30));
        }

        public void Dispose()
        {
            Host.Dispose();
            Gateway.Dispose();
            Erp.Dispose();
        }
    }

    public sealed class BravaTecTests : IClassFixture<Env>
    {
        /// <summary>
        /// Ids of the host data's products, order types and payment types, built from their tails
        /// by G.
        /// </summary>
        private static readonly Guid Sandwich = G("2d1"), Coffee = G("2d2"), Fake = G("2d3"), DineIn = G("7d1"), EmployeeDineIn = G("7d3");
        private static readonly Guid Cash = G("601"), Card = G("602"), BlueWallet = G("6d1"), GiftCard = G("6d2"), ManualCard = G("6d3"), GiftCert = G("6d4"), Rounding = G("6d5");
        private readonly Env _env;
        private HostState S => _env.State;
        private Guid User => S.Data.Users[0].Id;
        private BravaTecService Gateway => (BravaTecService)_env.Gateway.Service;
        private BravaTecErpService Erp => (BravaTecErpService)_env.Erp.Service;

        public BravaTecTests(Env env) { _env = env; }

        /// <summary>
        /// Appends the tail to a fixed prefix, so "601" gives the id ending in 000000000601.
        /// </summary>
        private static Guid G(string tail) => Guid.Parse("5e2d0000-0000-4000-8000-000000000" + tail);

        private void Submit(params EditCommand[] commands)
        {
            S.Submit(User, commands.ToList());
            // Allows 90 seconds, because the plugin's handlers may call both services before the
            // host is idle.
            Assert.True(S.WaitIdle(TimeSpan.FromSeconds(90)));
        }

        /// <summary>A dine-in order with these products, open on the edit screen.</summary>
        private Guid NewOrder(params Guid[] products)
        {
            var id = Guid.NewGuid();
            // The order type is set to DineIn in the same submission; the guard and employee tests
            // compare against it.
            Submit(new[] { new EditCommand { Kind = "CreateOrder", ItemId = id }, new EditCommand { Kind = "SetOrderType", OrderId = id, RefId = DineIn } }
                .Concat(products.Select(p => new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = Guid.NewGuid(), ProductId = p, Amount = 1 })).ToArray());
            S.ShowOrder(id);
            S.WaitIdle(TimeSpan.FromSeconds(30));
            return id;
        }

        private Order O(Guid id) => S.TryGetOrder(id);
        private string Ext(Guid id, string key) => O(id).TryGetExternalData(key);

        private void Press(string caption, params string[] answers)
        {
            foreach (var a in answers) S.QueueAnswer(a);
            // Uses the first button with this caption; the answers are queued before the press so
            // its dialogs can consume them in order.
            S.PressButton(S.GetButtons().First(b => b.Caption == caption).Id);
            Assert.True(S.WaitIdle(TimeSpan.FromSeconds(90)));
        }

        private void Pay(Guid order, Guid type, decimal? sum, params string[] answers)
        {
            foreach (var a in answers) S.QueueAnswer(a);
            // A null sum pays the unpaid rest, ResultSum − PaidSum.
            S.AddPayment(User, order, type, sum ?? O(order).ResultSum - O(order).PaidSum);
            Assert.True(S.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        private void Close(Guid order)
        {
            S.PayOrder(User, order, false);
            Assert.True(S.WaitIdle(TimeSpan.FromSeconds(90)));
        }

        private Guid GuestOrder(string phone = "971500000001", params Guid[] products)
        {
            // Uses one sandwich when no products are given.
            var id = NewOrder(products.Length > 0 ? products : new[] { Sandwich });
            // Guest check-in answers: "0" and then the phone, as GuestCheckIn's asserts show.
            Press("Marks & Spencer", "0", phone);
            return id;
        }

        private bool Said(string text) => S.Messages.Any(m => m.Contains(text));
        private static JObject Json(string s) => JObject.Parse(s);

        [Fact]
        public void Start_AddsButtonsPaymentSystemsAndTheWaiterServer()
        {
            // Subset, because the host may show other buttons and payment systems besides the
            // plugin's.
            Assert.Subset(S.GetButtons().Select(b => b.Caption).ToHashSet(), new[] { "Marks & Spencer", "Get employees. M&S", "MS Tips" }.ToHashSet());
            Assert.Subset(S.GetPaymentSystems().ToHashSet(), new[] { "Blue Wallet", "Gift Card", "Manual Card API", "Gift Certificate API" }.ToHashSet());
            using (var client = new HttpClient())
                Assert.Equal(404, (int)client.GetAsync($"http://127.0.0.1:{_env.WaiterPort}/api/anything").Result.StatusCode);
        }

        [Fact]
        public void GuestCheckIn_ByPhoneAndByEmail_BindsTheGuestAndTheWallet_UnknownPhoneIsRefused()
        {
            var id = GuestOrder();
            Assert.Equal("C-1", (string)Json(Ext(id, "Capillary"))["customerId"]);
            Assert.Equal(200m, (decimal)Json(Ext(id, "BlueWallet_Wallets"))["wallets"][0]["walletBalance"]);
            Assert.Single(O(id).ClientList);
            Assert.True(Said("Guest added. Haddad Amal. Blue Wallet 200"));

            // An unknown phone on the same order is refused and also removes the guest data bound
            // before.
            Press("Marks & Spencer", "0", "971500000099");
            Assert.True(Said("Customer not found."));
            Assert.Null(Ext(id, "Capillary"));

            // Answer "1" looks the guest up by email and finds the same contact number.
            Press("Marks & Spencer", "1", "amal@example.com");
            Assert.Equal("971500000001", (string)Json(Ext(id, "Capillary"))["contactNumber"]);
        }
        [Fact]
        public void EmployeeCheckIn_SetsTheEmployeeTypeAndDiscount_RemoveTakesThemOff_InactiveIsRefused()
        {
            var id = NewOrder(Sandwich);
            Press("Marks & Spencer", "2", "000123");
            Assert.Equal(EmployeeDineIn, O(id).OrderTypeInfo.Id);
            Assert.Contains(O(id).DiscountList, d => d.DiscountTypeInfo.Name == "Employee discount");
            Assert.Equal("000123", Ext(id, "Employee"));
            Assert.Equal("C-1", (string)Json(Ext(id, "Capillary"))["customerId"]);

            // Answer "5" undoes the employee check-in: the type returns to Common, the discount
            // goes, and both Employee and Capillary data are cleared.
            Press("Marks & Spencer", "5");
            Assert.Equal("Common", O(id).OrderTypeInfo.Name);
            Assert.Empty(O(id).DiscountList);
            Assert.Null(Ext(id, "Employee"));
            Assert.Null(Ext(id, "Capillary"));

            // The take-away employee type has no employee discount: the check-in still ends.
            Press("Marks & Spencer", "2", "000123");
            Assert.Equal("Employee take away", O(id).OrderTypeInfo.Name);
            Assert.Equal("000123", Ext(id, "Employee"));

            var other = NewOrder(Sandwich);
            // An inactive employee is refused with a message and no Employee data is stored.
            Press("Marks & Spencer", "2", "000125");
            Assert.True(Said("Employee is inactive."));
            Assert.Null(Ext(other, "Employee"));
        }

        [Fact]
        public void EmployeeSync_FillsTheCache_APhoneTypedForAnEmployeeGoesBackToTheDatabase()
        {
            S.PressButton(S.GetButtons().First(b => b.Caption == "Get employees. M&S").Id);
            // Polls up to 100 × 100 ms = 10 s for the ERP to get the sync request, then waits one
            // more second for the cache to be filled.
            for (var i = 0; i < 100 && !Erp.Received.Any(r => r.Path == "/api/employee/"); i++) System.Threading.Thread.Sleep(100);
            System.Threading.Thread.Sleep(1000);
            var id = NewOrder(Sandwich);
            Press("Marks & Spencer", "2", "000124", "971500000002");
            // No single-employee GET shows the id was resolved from the synced cache; the typed
            // phone is written back to the ERP's employee record, and the guest C-2 is bound.
            Assert.DoesNotContain(Erp.Received, r => r.Method == "GET" && r.Path == "/api/employee/000124/");
            Assert.Equal("971500000002", (string)Erp.Employees.First(e => (string)e["employeeId"] == "000124")["employeePhone"]);
            Assert.Equal("C-2", (string)Json(Ext(id, "Capillary"))["customerId"]);
        }

        [Fact]
        public void GiftCardBalance_ByBarcode_WrongPinIsRefused()
        {
            NewOrder(Sandwich);
            Press("Marks & Spencer", "3", "barcode:040000012034012034012034");
            // The barcode is accepted, while the typed number with PIN 0000 is refused.
            Assert.True(Said("Gift card 4000123412341234 added, Balance: "));
            Press("Marks & Spencer", "3", "text:4000123412341234", "text:0000");
            Assert.True(Said("Gift card number or PIN is incorrect"));
        }

        [Fact]
        public void BlueWallet_PaysTheOrder_LoyaltyAndSapGetIt_StornoSendsTheReturnToSap()
        {
            var id = GuestOrder();
            var balance = Gateway.Wallets[0].Balance;
            S.ShowPaymentScreen(id);
            // PIN 1234 is accepted here; the wrong-PIN test shows 9999 being refused.
            Pay(id, BlueWallet, null, "1234");
            // Baseline taken before the close, since the sale reaches the ERP later.
            var sales = Erp.Sales.Count;
            Close(id);
            // The wallet is charged only at close, by the order's 12.35.
            Assert.Equal(balance - 12.35m, Gateway.Wallets[0].Balance);
            var sale = Gateway.LoyaltyTransactions.Last();
            Assert.Equal("regular", (string)sale["type"]);
            // The plugin sends the sale to SAP in the background.
            SpinWait.SpinUntil(() => Erp.Sales.Count == sales + 1, 30000);
            var sap = Erp.Sales.Last();
            Assert.Equal("SALES", (string)sap["transactionType"]);
            Assert.Equal("BlueWallet", (string)sap["cards"][0]["cardTypeCode"]);
            Assert.Equal("C-1", (string)sap["customers"]["customerId"]);

            // New baseline, so only the return counts.
            sales = Erp.Sales.Count;
            S.StornoOrder(User, id);
            Assert.True(S.WaitIdle(TimeSpan.FromSeconds(90)));
            SpinWait.SpinUntil(() => Erp.Sales.Count == sales + 1, 30000);
            Assert.Equal("RETURNS", (string)Erp.Sales.Last()["transactionType"]);
        }

        [Fact]
        public void Storno_CreditsTheBlueWalletAndTheGiftCardBack()
        {
            // Baselines of both instruments before paying, since the storno must restore them
            // exactly.
            var (wallet, card) = (Gateway.Wallets[0].Balance, Gateway.GiftCards[0].Balance);
            var w = GuestOrder();
            S.ShowPaymentScreen(w);
            Pay(w, BlueWallet, null, "1234");
            Close(w);
            var g = NewOrder(Coffee);
            S.ShowPaymentScreen(g);
            Pay(g, GiftCard, null, "text:4000123412341234", "text:5555");
            Close(g);
            // The coffee's 9.80 is charged to the card at close.
            Assert.Equal(card - 9.8m, Gateway.GiftCards[0].Balance);
            S.StornoOrder(User, w);
            S.StornoOrder(User, g);
            Assert.True(S.WaitIdle(TimeSpan.FromSeconds(90)));
            Assert.Equal(wallet, Gateway.Wallets[0].Balance);
            Assert.Equal(card, Gateway.GiftCards[0].Balance);
        }

        [Fact]
        public void ClosedGuestOrderDeleted_SendsTheLoyaltyReturn()
        {
            var id = GuestOrder();
            // A card payment with a bound guest: the storno still sends a loyalty return.
            Pay(id, Card, null);
            Close(id);
            S.StornoOrder(User, id);
            Assert.True(S.WaitIdle(TimeSpan.FromSeconds(90)));
            Assert.Equal("return", (string)Gateway.LoyaltyTransactions.Last()["type"]);
        }

        [Fact]
        public void BlueWallet_TwoOrdersCollected_EachIsChargedWithItsOwnPin()
        {
            var first = GuestOrder();
            S.ShowPaymentScreen(first);
            Pay(first, BlueWallet, null, "1234");
            var second = GuestOrder();
            S.ShowPaymentScreen(second);
            Pay(second, BlueWallet, null, "9999");
            var balance = Gateway.Wallets[0].Balance;
            // Closing the first order charges only its own 12.35; the second, paid with another
            // PIN, is not charged.
            Close(first);
            Assert.Equal(balance - 12.35m, Gateway.Wallets[0].Balance);
            // Removes the second order's pending payment, which was never charged.
            S.DeletePayment(User, second, O(second).PaymentList[0].Id);
        }

        [Fact]
        public void BlueWallet_WrongPin_CancelsThePayment()
        {
            var id = GuestOrder();
            var balance = Gateway.Wallets[0].Balance;
            S.ShowPaymentScreen(id);
            Pay(id, BlueWallet, null, "9999");
            // A close with the wrong PIN throws and leaves the wallet balance untouched.
            Assert.ThrowsAny<Exception>(() => S.PayOrder(User, id, false));
            Assert.True(Said("Wallet PIN is incorrect"));
            Assert.Equal(balance, Gateway.Wallets[0].Balance);
            // Removes the failed payment from the order.
            S.DeletePayment(User, id, O(id).PaymentList[0].Id);
        }

        [Fact]
        public void GiftCard_PaysFromTheCard_AtMostTheUnpaidRestAndTheBalance()
        {
            var id = NewOrder(Sandwich, Sandwich);
            S.ShowPaymentScreen(id);
            var balance = Gateway.GiftCards[0].Balance;
            // Two sandwiches cost 24.70; after 20 in cash, 4.70 is unpaid, so the 24.70 asked of
            // the gift card is cut to 4.70.
            Pay(id, Cash, 20m);
            Pay(id, GiftCard, 24.70m, "text:4000123412341234", "text:5555");
            Close(id);
            Assert.Equal(balance - 4.70m, Gateway.GiftCards[0].Balance);

            // Nine sandwiches cost 111.15, more than the card holds, so the payment is cut to the
            // card balance.
            var big = NewOrder(Enumerable.Repeat(Sandwich, 9).ToArray());
            S.ShowPaymentScreen(big);
            Pay(big, GiftCard, null, "text:4000123412341234", "text:5555");
            Assert.Equal(Gateway.GiftCards[0].Balance, O(big).PaymentList.Single().Sum);
            // Removes the payment so the card is not charged.
            S.DeletePayment(User, big, O(big).PaymentList[0].Id);
        }

        [Fact]
        public void ManualCardAndGiftCertificate_KeepTheirDataForReportsAndSap_ShortCardNumberIsRefused()
        {
            var id = NewOrder(Sandwich, Coffee);
            S.ShowPaymentScreen(id);
            // Answers "0" and "42": a two-digit number is refused, and AddPayment throws this
            // message.
            S.QueueAnswer("0"); S.QueueAnswer("text:42");
            Assert.Equal("Only four digits are allowed!", Assert.ThrowsAny<Exception>(() => S.AddPayment(User, id, ManualCard, 10m)).Message);
            // The retry uses four digits and a second value; the report line expected below joins
            // the masked number, that value and 12/30.
            Pay(id, ManualCard, 10m, "0", "text:4242", "text:777");
            // Answers "1" and a certificate number, which is kept as the order's GiftCertificate
            // data.
            Pay(id, GiftCert, null, "1", "CERT-9");
            var sales = Erp.Sales.Count;
            Close(id);
            SpinWait.SpinUntil(() => Erp.Sales.Count == sales + 1, 30000);
            Assert.Equal("****4242 777 12/30", O(id).PaymentList.First(p => p.TypeInfo.Id == ManualCard).Context.InfoForReports);
            Assert.Equal("CERT-9", (string)Json(Ext(id, "GiftCertificate"))["certificateNumber"]);
            // The ERP sale lists both tenders by their type codes.
            var tenders = Erp.Sales.Last()["tenders"].Select(t => (string)t["tenderTypeCode"]).ToList();
            Assert.Contains("ManualCard Visa", tenders);
            Assert.Contains("GiftCert Electronic", tenders);
        }

        [Fact]
        public void EReceipt_GuestEmailSwitchesTheOrderType_WithoutEmailTheCashierTypesOne()
        {
            var id = GuestOrder();
            S.QueueAnswer("cancel");
            S.ShowPaymentScreen(id);
            S.WaitIdle(TimeSpan.FromSeconds(30));
            // The guest's stored email switches the type to the eReceipt one and sets both
            // external data keys.
            Assert.Equal("Dine-in eReceipt", O(id).OrderTypeInfo.Name);
            Assert.Equal("amal@example.com", Ext(id, "EReciept"));
            Assert.Equal("True", Ext(id, "eBill"));

            var other = GuestOrder("971500000002");
            // For a guest without an email, the cashier first types "bad", which is refused, then
            // retries with a valid address.
            foreach (var a in new[] { "0", "bad", "0", "omar@example.com" }) S.QueueAnswer(a);
            S.ShowPaymentScreen(other);
            S.WaitIdle(TimeSpan.FromSeconds(30));
            Assert.True(Said("Invalid email address entered"));
            Assert.Equal("omar@example.com", Ext(other, "EReciept"));
            Assert.Equal("Dine-in eReceipt", O(other).OrderTypeInfo.Name);
        }

        [Fact]
        public void PaymentScreen_DropsAnotherOrdersGiftCardData_WhenThereIsNoWalletData()
        {
            var id = NewOrder(Sandwich);
            // Gift-card transaction data naming another order, on an order without wallet data.
            Submit(new EditCommand { Kind = "AddExternalData", OrderId = id, Key = "GiftCard_Transaction_Request", Value = "{\"orderId\":\"other\"}", Flag = true });
            S.ShowPaymentScreen(id);
            S.WaitIdle(TimeSpan.FromSeconds(30));
            Assert.Null(Ext(id, "GiftCard_Transaction_Request"));
        }

        [Fact]
        public void CashRounding_CutsCashToThePrecision_AndPaysTheRestWithTheRoundingType_Once()
        {
            var id = NewOrder(Sandwich, Coffee);
            S.ShowPaymentScreen(id);
            // Sandwich 12.35 plus coffee 9.80 is 22.15: the cash is cut to 22.0 and the 0.15 rest
            // goes on as a separate Rounding payment.
            Pay(id, Cash, 22.15m);
            var payments = O(id).PaymentList;
            Assert.Equal(22.0m, payments.Single(p => p.TypeInfo.Id == Cash).Sum);
            Assert.Equal(0.15m, payments.Single(p => p.TypeInfo.Id == Rounding).Sum);
        }

        [Fact]
        public void Tips_ButtonOnlyWithACardPayment_AddsTheTipsItem()
        {
            var id = NewOrder(Sandwich);
            S.ShowPaymentScreen(id);
            Pay(id, Cash, 1m);
            // With only cash, the tips button is disabled; a card payment enables it.
            Assert.False(S.GetButtons().First(b => b.Caption == "MS Tips").IsEnabled);
            Pay(id, Card, 5m);
            // A tip of 3 becomes a Tips item priced 3.
            Press("MS Tips", "decimal:3");
            Assert.Equal(3m, O(id).ItemList.Single(i => i.Product.Name == "Tips").Price);
        }

        [Fact]
        public void OrderTypeGuard_AManualEmployeeTypeWithoutEmployeeIsReverted()
        {
            var id = NewOrder(Sandwich);
            // Setting the employee type by hand, with no employee checked in, reverts to DineIn
            // with a message.
            Submit(new EditCommand { Kind = "SetOrderType", OrderId = id, RefId = EmployeeDineIn });
            Assert.Equal(DineIn, O(id).OrderTypeInfo.Id);
            Assert.True(Said("prohibitted"));
        }

        [Fact]
        public void Barcode_YellowLabelAddsAtItsPrice_PlainSkuAddsTheProduct_UnknownIsRefused()
        {
            var id = NewOrder();
            // The labelled barcode adds an item at 9.99 and stores −9.99 keyed by the new item's
            // id.
            Assert.True(S.ScanBarcode("270X3601X1235X999"));
            S.WaitIdle(TimeSpan.FromSeconds(30));
            var item = O(id).ItemList.Single();
            Assert.Equal(9.99m, item.Price);
            Assert.Equal(-9.99m, (decimal)Json(Ext(id, "YellowBarcodeItems"))[item.Id.ToString()]);
            // A plain SKU adds its product; an unknown one returns false with a message.
            Assert.True(S.ScanBarcode("3602"));
            Assert.False(S.ScanBarcode("5555"));
            Assert.True(Said("Item with Sku 5555 not found!"));
        }

        [Fact]
        public void EMenuOrder_BindsTheGuestFromItsPhone()
        {
            var id = Guid.NewGuid();
            // An eMenu order with a guest phone in its external data gets the guest and wallet
            // bound without any cashier dialog.
            Submit(new EditCommand { Kind = "CreateOrder", ItemId = id }, new EditCommand { Kind = "OriginName", OrderId = id, Name = "eMenu" },
                new EditCommand { Kind = "AddExternalData", OrderId = id, Key = "eMenuGuestPhoneNumber", Value = "+971500000001", Flag = true });
            Assert.Equal("C-1", (string)Json(Ext(id, "Capillary"))["customerId"]);
            Assert.NotNull(Ext(id, "BlueWallet_Wallets"));
        }

        [Fact]
        public void Sap_ASaleNotSentWhileTheServerIsDown_GoesWithTheNextOne()
        {
            var count = Erp.Sales.Count;
            // With the ERP down, the first sale is not received at close.
            Erp.Available = false;
            var first = NewOrder(Sandwich);
            Pay(first, Card, null);
            Close(first);
            Assert.Equal(count, Erp.Sales.Count);
            Erp.Available = true;
            // The second order gets Fake and two sandwiches, then a compound coffee with its
            // primary component.
            var second = NewOrder(Fake, Sandwich, Sandwich);
            var compound = Guid.NewGuid();
            Submit(new EditCommand { Kind = "AddCompound", OrderId = second, ItemId = compound, ProductId = Coffee },
                new EditCommand { Kind = "AddPrimaryComponent", OrderId = second, ParentId = compound, ItemId = Guid.NewGuid(), ProductId = Coffee });
            // The service cheque is printed first, so the removed line goes through DeletePrinted.
            S.PrintServiceCheque(User, second);
            Submit(new EditCommand { Kind = "DeletePrinted", OrderId = second, ItemIds = new[] { O(second).ItemList[0].Id }.ToList() });
            Pay(second, Cash, 20m);
            // Two 20 cash payments, 40 in all.
            Pay(second, Cash, 20m);
            Close(second);
            // Both sales arrive once the ERP is back: the held one and this one.
            SpinWait.SpinUntil(() => Erp.Sales.Count == count + 2, 30000);
            Assert.Equal(count + 2, Erp.Sales.Count);
            // The sale is found by one of its article numbers; its tenders total 34.50, the
            // order's sum, not the 40 paid in cash.
            var sale = Erp.Sales.Skip(count).Single(s => s["lineItems"].Any(l => (string)l["articleNumber"] == "100002"));
            Assert.Equal(34.50m, sale["tenders"].Sum(t => (decimal)t["tenderAmount"]));
        }
    }
}
