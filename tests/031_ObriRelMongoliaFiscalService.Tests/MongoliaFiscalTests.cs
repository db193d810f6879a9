/*
 * Drives the Mongolia fiscal plugin end to end. Each test builds orders in a loaded host state and
 * acts as the cashier through queued dialog answers and button presses. It then pays or cancels,
 * and checks the JSON the plugin sent to the in-process e-barimt service along with the messages
 * the host recorded. The constructor starts that service, points a copy of the plugin's config at
 * the service's address and loads the plugin; Dispose unloads the plugin before stopping the
 * service. Tax reason codes reach the plugin through its SQLite receipt cache, which StoreCodes
 * writes before payment. Since xUnit builds a new instance per test, every test gets its own
 * directory, service and host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrontHost;
using Get.Common.SqlLiteCache;
using Newtonsoft.Json.Linq;
using ObriRel.MongoliaFiscalService.DTOs;
using ObriRel.MongoliaFiscalService.Mappers;
using ObriRel.MongoliaFiscalService.Models;
using ObriRel.MongoliaFiscalService.Services;
using ObriRel.MongoliaFiscalService.Wpf;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace ObriRel.MongoliaFiscalService.Tests
{
    /// <summary>
    /// The plugin runs in its own domain as FrontHost starts it; the e-barimt replacement (PosAPI and tax
    /// codes) runs in-process. The WPF reason-code window does not run under Mono: its view model is
    /// driven here, and what the window stores (the chosen codes in the plugin's receipt cache) is
    /// written the way the plugin writes it.
    /// </summary>
    public sealed class MongoliaFiscalTests : IDisposable
    {
        // HostData.Mongolia.json: the products with their tax categories
        private static readonly Guid Burger = Guid.Parse("5e2d0000-0000-4000-8000-000000000201"); // VAT 10%
        private static readonly Guid Fries = Guid.Parse("5e2d0000-0000-4000-8000-000000000202");  // VAT 0%
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");   // VAT 10%
        private static readonly Guid Water = Guid.Parse("5e2d0000-0000-4000-8000-000000000204");  // VAT free
        private static readonly Guid Cash = Guid.Parse("5e2d0000-0000-4000-8000-000000000601");

        /// <summary>
        /// Per-instance temporary folder for the rewritten config and the plugin's data folder; the
        /// random suffix keeps instances apart.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mfs-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.Mongolia.json"));
        private readonly EbarimtService _ebarimt = new EbarimtService();
        private readonly RemoteServiceHost _server;
        private readonly PluginHost _host;
        private readonly Guid _user;

        public MongoliaFiscalTests()
        {
            // Discards the host's text output; the tests check the recorded Messages instead.
            _state.Output = TextWriter.Null;
            _user = _state.Data.Users[0].Id;
            // The service must exist before the config is written, because its BaseUrl goes into
            // that config.
            _server = new RemoteServiceHost(_ebarimt);
            _host = new PluginHost(_state, _dir);
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.MongoliaFiscalService.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            // The copy differs from the shipped config only in the service address, so the plugin
            // posts to this process; the plugin is loaded only after this file is written.
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:9031/", _server.BaseUrl));
            _host.Load(plugin, config);
        }

        public void Dispose()
        {
            // The plugin goes first so it is not left calling a stopped service; a folder that
            // cannot be deleted is left in place instead of failing the test.
            _host.Dispose();
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Creates the order and one line per product in a single submission. items[i] is the item
        /// id of products[i], so callers can address a line by its product's position. It waits up
        /// to 30 seconds for the host to go idle, then opens the order, which the order-edit button
        /// acts on.
        /// </summary>
        private (Guid order, Guid[] items) NewOrder(params Guid[] products)
        {
            var id = Guid.NewGuid();
            var items = products.Select(_ => Guid.NewGuid()).ToArray();
            _state.Submit(_user, new[] { new EditCommand { Kind = "CreateOrder", ItemId = id } }
                .Concat(products.Select((p, i) => new EditCommand { Kind = "AddProduct", OrderId = id, ItemId = items[i], ProductId = p, Amount = 1 })).ToList());
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            _state.ShowOrder(id);
            return (id, items);
        }

        /// <summary>The cashier presses the plugin's order-edit button and answers the type chooser and the keyboard.</summary>
        private void EnterBuyer(string typeIndex, string number)
        {
            // Both answers are queued before the press, because the button's dialogs consume them
            // in this order: the buyer type index first, then the number.
            _state.QueueAnswer(typeIndex);
            _state.QueueAnswer(number);
            // Single: the host data must offer exactly one button on the order-edit screen.
            _state.PressButton(_state.GetButtons().Single(b => b.Place == ButtonPlace.OrderEditScreen).Id);
        }

        private void PayCash(Guid order)
        {
            // Pays the whole ResultSum in cash so that the close succeeds; the tests expect the
            // receipt to be posted during this close.
            _state.AddPayment(_user, order, Cash, _state.TryGetOrder(order).ResultSum);
            _state.PayOrder(_user, order, false);
        }

        /// <summary>
        /// Bodies of the POST requests the service received, in arrival order; DELETE requests are
        /// looked up separately in Received.
        /// </summary>
        private JObject[] Posted => _ebarimt.Received.Where(r => r.Method == "POST").Select(r => r.Json).ToArray();

        /// <summary>What the reason-code window stores: the order's exempt items with their chosen codes.</summary>
        private void StoreCodes(Guid order, params (Guid item, string taxType, string code)[] codes)
        {
            // Opens the same database file the plugin keeps under its data folder, so the plugin
            // reads these rows when it builds the receipt.
            var cache = new ReceiptCache(new SqliteDatabase(Path.Combine(_dir, "data", "ObriRel.MongoliaFiscalService", "MongoliaFiscalService.db")));
            // Keeps any entry already stored for the order and replaces only its item list; with
            // no entry, a fresh one is created.
            cache.TryGetValue(order, out var receipt);
            receipt = receipt ?? new ReceiptProductsCache();
            receipt.ProductCacheItems = codes.Select(c => new ProductCacheItem { Id = c.item, TaxType = c.taxType, TaxProductCode = c.code }).ToList();
            cache.AddOrUpdate(order, receipt);
        }

        [Fact]
        public void BuyerData_B2CConsumerNoGoesOnTheReceipt_WrongLengthIsRefused()
        {
            var (order, _) = NewOrder(Burger);
            // Seven digits are refused with an error message; the retry with eight digits is the
            // one recorded.
            EnterBuyer("0", "1234567");
            Assert.Contains("error: Invalid Consumer No. It should be 8 characters long. (MongoliaFiscalService)", _state.Messages);
            EnterBuyer("0", "12345678");
            Assert.Contains("notification: Receipt data recorded: B2C_RECEIPT 12345678 (MongoliaFiscalService)", _state.Messages);
            PayCash(order);
            // Single: the refused attempt sent nothing, so the sale is the only POST.
            var sent = Posted.Single();
            Assert.Equal("B2C_RECEIPT", (string)sent["type"]);
            Assert.Equal("12345678", (string)sent["consumerNo"]);
            Assert.Equal("12345678", _ebarimt.Receipts.Values.Single().ConsumerNo);
        }

        [Fact]
        public void VatReasonCodes_ViewModelOffersTheValidCodesOfEachItemsTaxType()
        {
            // Fetches the code list from the service's tax-code endpoint over HTTP, so the view
            // model gets the same data the service serves.
            var codes = Newtonsoft.Json.JsonConvert.DeserializeObject<VatReasonCodeResponse>(
                new System.Net.WebClient().DownloadString(_server.BaseUrl + "api/receipt/receipt/getProductTaxCode"));
            var water = new ProductViewModel { Id = Guid.NewGuid(), Name = "Water 0.5", TaxType = "VAT_FREE" };
            var fries = new ProductViewModel { Id = Guid.NewGuid(), Name = "Fries", TaxType = "VAT_ZERO" };
            var vm = new SelectVatReasonCodeViewModel(new List<ProductViewModel> { water, fries }, codes);

            vm.SelectedProduct = water;
            Assert.Equal(new[] { "305", "330" }, vm.Codes.Select(c => c.TaxProductCode)); // 399 has expired, 501 is VAT_ZERO
            // Codes[1] is 330, following the order asserted just above.
            vm.SelectedCode = vm.Codes[1];
            vm.ApplySelected();
            Assert.Equal("330", water.TaxProductCode);
            // Save stays disabled while any listed product lacks a code; fries has none yet.
            Assert.False(vm.SaveCommand.CanExecute(null));

            vm.SelectedProduct = fries;
            Assert.Equal("501", vm.Codes.Single().TaxProductCode);
            vm.SelectedCode = vm.Codes[0];
            // ApplyAll sets the selected 501; water, which has another tax type, keeps its 330.
            // With both products coded, Save becomes possible.
            vm.ApplyAllCommand.Execute(null);
            Assert.Equal("501", fries.TaxProductCode);
            Assert.Equal("330", water.TaxProductCode);
            Assert.True(vm.SaveCommand.CanExecute(null));
        }

        [Fact]
        public void FiscalReceipt_OneReceiptPerTaxTypeWithCodesAndVat_PrintedAfterTheCheque()
        {
            var (order, items) = NewOrder(Burger, Water, Fries);
            // items[1] is the water line and items[2] the fries line, following NewOrder's order;
            // the burger gets no code.
            StoreCodes(order, (items[1], "VAT_FREE", "305"), (items[2], "VAT_ZERO", "501"));
            PayCash(order);

            var sent = Posted.Single();
            var receipts = sent["receipts"].ToDictionary(r => (string)r["taxType"]);
            // One receipt per tax type present in the order, expected in this order in the posted
            // array.
            Assert.Equal(new[] { "VAT_ZERO", "VAT_FREE", "VAT_ABLE" }, receipts.Keys);
            Assert.Equal("305", (string)receipts["VAT_FREE"]["items"].Single()["taxProductCode"]);
            Assert.Equal(31.82m, (decimal)receipts["VAT_ABLE"]["totalVAT"]); // 350 with 10 % VAT included
            // Worked value: 350 × 10 / 110 = 31.818…, rounded to 31.82; the zero-rated and free
            // receipts add no VAT, so the sale total equals the VAT_ABLE one.
            Assert.Equal(31.82m, (decimal)sent["totalVAT"]);
            // The int cast compares whole units of the total over all three receipts.
            Assert.Equal(580, (int)sent["totalAmount"]);
            Assert.Equal("CASH", (string)sent["payments"].Single()["code"]);

            var stored = _ebarimt.Receipts.Values.Single();
            Assert.Equal(31.82m, stored.TotalVat);
            // The last print message is used because the fiscal slip is expected after the cheque;
            // it must carry the service's id, lottery and QR data.
            var printed = _state.Messages.Last(m => m.StartsWith("print: <center>"));
            Assert.Contains(stored.Id, printed);
            Assert.Contains(stored.Lottery, printed);
            Assert.Contains($"<qrcode>{stored.QrData}</qrcode>", printed);
        }

        [Fact]
        public void Storno_DeletesTheReceiptWithItsIdAndDate()
        {
            var (order, _) = NewOrder(Burger);
            PayCash(order);
            var stored = _ebarimt.Receipts.Values.Single();
            // Before the storno, the service holds the receipt undeleted.
            Assert.Null(stored.DeletedAt);

            _state.StornoOrder(_user, order);
            // The DELETE body must carry the id and date the service returned for the sale; the
            // service then marks the stored receipt deleted.
            var deleted = _ebarimt.Received.Single(r => r.Method == "DELETE").Json;
            Assert.Equal(stored.Id, (string)deleted["id"]);
            Assert.Equal(stored.Date, (string)deleted["date"]);
            Assert.NotNull(stored.DeletedAt);
        }

        [Fact]
        public void Storno_WithNoReceiptIdKept_SendsNoSale()
        {
            var (order, _) = NewOrder(Burger);
            PayCash(order);
            // an entry without the receipt Id, as kept for an order sold before the plugin was set up
            new ReceiptCache(new SqliteDatabase(Path.Combine(_dir, "data", "ObriRel.MongoliaFiscalService", "MongoliaFiscalService.db"))).AddOrUpdate(order, new ReceiptProductsCache());
            // With the id gone from the entry, no DELETE goes out, and the only POST remains the
            // original sale.
            _state.StornoOrder(_user, order);
            Assert.Single(Posted);
            Assert.DoesNotContain(_ebarimt.Received, r => r.Method == "DELETE");
        }

        [Fact]
        public void CompoundItem_GoesOnTheReceiptWithItsModifiers()
        {
            // NewOrder with no products gives an empty order for the compound item added next.
            var (order, _) = NewOrder();
            var pizza = Guid.NewGuid();
            _state.Submit(_user, new List<EditCommand>
            {
                new EditCommand { Kind = "AddCompound", OrderId = order, ItemId = pizza, ProductId = Burger },
                new EditCommand { Kind = "AddPrimaryComponent", OrderId = order, ItemId = Guid.NewGuid(), ParentId = pizza, ProductId = Burger },
                new EditCommand { Kind = "AddModifier", OrderId = order, ItemId = Guid.NewGuid(), ParentId = pizza, ProductId = Cola, Amount = 1 }, // 120.50, VAT 10 %
            });
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            PayCash(order);
            // Burger 350 plus the cola modifier 120.50 gives 470.50, all at 10 % VAT, so there is
            // one receipt; the int cast compares it as 470.
            Assert.Equal(470, (int)Posted.Single()["receipts"].Single()["totalAmount"]);

            // a VAT-free water modifier rides on its burger's line (no receipt of its own); half a cola keeps its quantity
            var (other, items) = NewOrder(Burger);
            _state.Submit(_user, new List<EditCommand>
            {
                new EditCommand { Kind = "AddModifier", OrderId = other, ItemId = Guid.NewGuid(), ParentId = items[0], ProductId = Water, Amount = 1 },
                new EditCommand { Kind = "AddProduct", OrderId = other, ItemId = Guid.NewGuid(), ProductId = Cola, Amount = 0.5m },
            });
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
            PayCash(other);
            var receipt = Posted.Last()["receipts"].Single();
            Assert.Equal(490, (int)receipt["totalAmount"]); // 350 + 80 + 60.25
            // The fractional quantity 0.5 goes on the item as it is, not rounded to a whole unit.
            Assert.Equal(0.5m, (decimal)receipt["items"].Single(i => (string)i["name"] == "Cola 0.5")["qty"]);
        }

        [Fact]
        public void ExemptItemWithoutCode_PrintingRefusedBeforeAnythingIsSent()
        {
            var (order, items) = NewOrder(Burger, Water);
            StoreCodes(order, (items[1], "VAT_FREE", null)); // the window closed without a code
            // The close throws, and the empty Posted shows the check happens before any request.
            var e = Assert.ThrowsAny<Exception>(() => PayCash(order));
            Assert.Contains("tax type that is not supported", e.Message);
            Assert.Empty(Posted);
        }

        [Fact]
        public void B2BWithAMalformedTin_TheServiceRefusesAndThePrintingStops_AValidTinIsIssuedWithoutLottery()
        {
            var (order, _) = NewOrder(Burger);
            // Type index "1" selects a B2B receipt, as the asserts below show; the TIN is not
            // checked at entry, so the refusal surfaces only at payment, with the service's own
            // message.
            EnterBuyer("1", "12AB");
            var e = Assert.ThrowsAny<Exception>(() => PayCash(order));
            Assert.Contains("customerTin '12AB' is not a TIN", e.Message);
            // A refused receipt is not stored by the service.
            Assert.Empty(_ebarimt.Receipts);

            var (other, _) = NewOrder(Burger);
            EnterBuyer("1", "37900846788");
            PayCash(other);
            var sent = Posted.Last();
            Assert.Equal("B2B_RECEIPT", (string)sent["type"]);
            Assert.Equal("37900846788", (string)sent["receipts"][0]["customerTin"]);
            // The B2B receipt is stored with an empty lottery string.
            Assert.Equal("", _ebarimt.Receipts.Values.Single().Lottery);
        }
    }
}
