/*
 * Tests a kiosk's calls over the websocket to the plugin that the host in KioskFixture runs, one
 * plugin per class. The fixture's Kiosk connection is already authorized. Tests of registration,
 * refused authorization and notification clients open their own connections and dispose of them.
 * Host state is read and changed through the fixture's State, and cashier actions go through
 * Cashier. Submit, OrderOf and End are static so that the other part of this class and
 * KioskPluginTests can share them. Each kiosk session ends with finalize before that kiosk opens
 * its next one.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Host;
using Xunit;
using static ObriRel.Front.Kiosk.Tests.KioskFixture;

namespace ObriRel.Front.Kiosk.Tests
{
    /// <summary>A kiosk's calls over the websocket to the plugin as FrontHost starts it (one plugin for the class).</summary>
    public sealed partial class KioskTests : IClassFixture<KioskFixture>
    {
        /// <summary>
        /// One fixture, and so one plugin and one authorized kiosk, serves every test in the class,
        /// so state that one test changes is seen by the next unless it is put back.
        /// </summary>
        private readonly KioskFixture _f;
        public KioskTests(KioskFixture fixture) => _f = fixture;

        /// <summary>
        /// Reads error.code. A reply without an error object throws rather than yielding a code.
        /// </summary>
        internal static int ErrorCode(JObject answer) => (int)answer["error"]["code"];

        /// <summary>The kiosk's basket (dishes and packages) submitted in its session, to eat in.</summary>
        internal static JToken Submit(KioskClient kiosk, string session, object basket) => kiosk.Result("SubmitBasket", basket, new { inside = true }, "r1", session, false);

        /// <summary>The host's order of a submitted basket.</summary>
        internal static IOrder OrderOf(KioskFixture fixture, JToken basket) => fixture.State.TryGetOrder((Guid)basket["orderInfo"]["id"]);

        /// <summary>The kiosk ends its session unpaid (a kiosk starts its next session only after finalize).</summary>
        internal static void End(KioskClient kiosk, string session) => kiosk.Call("finalize", "", session, false);

        [Fact]
        public void TempCode_RegistersTheKioskOfItsMac_Once()
        {
            // A connection of its own rather than the shared authorized kiosk, disposed at the end
            // of the block.
            using (var kiosk = _f.Connect())
            {
                var code = (string)kiosk.Result("GenerateTempCode");
                Assert.Matches("^[0-9]{4}$", code);
                Assert.Equal(Sst, (Guid)kiosk.Result("Register", code));
                // A temp code is good for one registration only: the second Register with it is
                // refused.
                Assert.Equal("TempCode is invalid", (string)kiosk.Call("Register", code)["error"]["data"]);
            }
        }

        [Fact]
        public void Authorize_RefusedLicence_AnswersTheKioskWithItsError_AndTheKioskStaysOut()
        {
            using (var kiosk = _f.Connect())
            {
                // Authorization is refused for this connection, so every data call after it
                // answers Authorize first!
                var answer = kiosk.Call("Authorize", Sst, new[] { "Normal" }, "1.0", "All", false);
                Assert.Equal(-1021, ErrorCode(answer));
                Assert.Equal("Authorize error", (string)answer["error"]["message"]);
                Assert.Contains("36031418", (string)answer["error"]["additionalInfo"][0]["Footer"]);
                foreach (var method in new[] { "GetConfig", "GetTheme", "GetDirectory", "GetActiveProducts", "GetProductGroups", "GetPaymentTypes" })
                    Assert.Equal("Authorize first!", (string)kiosk.Call(method)["error"]["data"]);
                Assert.Equal("Authorize first!", (string)kiosk.Call("getDish", "2000002012341")["error"]["data"]);
                // -32601 is the JSON-RPC code for an unknown method, and it is answered even
                // without authorization.
                Assert.Equal(-32601, ErrorCode(kiosk.Call("NoSuchMethod")));
            }
        }

        [Fact]
        public void ConfigAndTheme_AreTheKiosksSettingsRecord()
        {
            var config = _f.Kiosk.Result("GetConfig");
            Assert.Equal(Sst, (Guid)config["Id"]);
            // GetConfig returns the kiosk's settings record: its id Sst, code, MAC and order type.
            Assert.Equal(("K1", Mac, Id(701)), ((string)config["Code"], (string)config["MAC"], (string)config["OrderTypeId"]));
            Assert.Equal("R", (string)_f.Kiosk.Result("GetTheme")["currencySymbol"]);
        }

        [Fact]
        public void Directory_IsTheHierarchyOfTheStorageOverTheHubMenuAndHostProducts()
        {
            var menu = _f.Kiosk.Result("GetDirectory");
            // Products are sorted because their order in the directory is not checked, while
            // groups are compared in the order given.
            Assert.Equal(new[] { Id(201), Id(202), Id(203), Id(204) }, menu["products"].Select(p => (string)p["id"]).OrderBy(i => i));
            Assert.Equal(new[] { (Id(101), "Kitchen"), (Id(102), "Drinks") }, menu["groups"].Select(g => ((string)g["id"], (string)g["name"])));
            var burger = menu["products"].First(p => (string)p["id"] == Id(201));
            Assert.Equal(("Burger", 350m), ((string)burger["name"], (decimal)burger["price"]));
            // Burger's scale lists both of its sizes, in order.
            Assert.Equal(new[] { Id(311), Id(312) }, burger["scale"]["sizes"].Select(s => (string)s["id"]));
        }

        [Fact]
        public void TillLists_AreTheHostsActiveProductsGroupsAndEnabledPaymentTypes()
        {
            // The lists are compared element by element in the host's order, so the plugin's order
            // matters too.
            Assert.Equal(_f.State.Data.Products.Select(p => p.Id.ToString()), _f.Kiosk.Result("GetActiveProducts").Select(p => (string)p["Id"]));
            Assert.Equal(_f.State.Data.Groups.Select(g => g.Id.ToString()), _f.Kiosk.Result("GetProductGroups").Select(g => (string)g["Id"]));
            var types = _f.Kiosk.Result("GetPaymentTypes").Select(t => (string)t["Name"]).ToList();
            // Disabled payment types are left out, and Kiosk must be among the enabled ones.
            Assert.Equal(_f.State.Data.PaymentTypes.Where(t => t.IsEnabled).Select(t => t.Name), types);
            Assert.Contains("Kiosk", types);
        }

        [Fact]
        public void ImageById_IsTheMenuPictureInBase64_OrAnError()
        {
            // The image id is taken from the directory's media entry for Burger.
            var imageId = (string)_f.Kiosk.Result("GetDirectory")["products"].First(p => (string)p["id"] == Id(201))["media"]["defaultImage"];
            var image = _f.Kiosk.Result("GetImageById", imageId);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(_f.Picture)), (string)image["base64Image"]);
            // An unknown id answers -27000 instead of an empty image.
            Assert.Equal(-27000, ErrorCode(_f.Kiosk.Call("GetImageById", Guid.NewGuid())));
            // Unlike GetImageById, the HTTP route returns raw bytes, which are compared with the
            // file unencoded.
            using (_f.Connect()) // the file over HTTP, to the address of a connected kiosk
            using (var web = new WebClient())
                Assert.Equal(File.ReadAllBytes(_f.Picture), web.DownloadData($"http://127.0.0.1:{_f.Port}/media/{imageId}"));
        }

        [Fact]
        public void GetDish_ReadsWeightPieceAndGtinBarcodes()
        {
            var weighed = _f.Kiosk.Result("getDish", "2000002012341"); // 20 | product 00002 (Fries) | 01234 g
            // 01234 grams gives an amount of 1.234, that is, the gram count divided by 1000.
            Assert.Equal((Id(202), 1.234m), ((string)weighed["dish"]["id"], (decimal)weighed["amount"]));
            // A weighed dish carries behavior flags, while the piece dish below has none.
            Assert.NotEmpty(weighed["dish"]["behaviorFlags"]);
            var pieces = _f.Kiosk.Result("getDish", "2100004000035"); // 21 | product 00004 (Water) | 3 pieces
            Assert.Equal((Id(204), 3m), ((string)pieces["dish"]["id"], (decimal)pieces["amount"]));
            Assert.Empty(pieces["dish"]["behaviorFlags"]);
            var gtin = _f.Kiosk.Result("getDish", "04601234567893"); // Cola's barcode
            // A GTIN barcode gives one unit and also returns the matched product's name.
            Assert.Equal((Id(203), 1m, "Cola 0.5"), ((string)gtin["dish"]["id"], (decimal)gtin["amount"], (string)gtin["products"][0]["name"]));
            var bad = _f.Kiosk.Call("getDish", "123");
            // An unparsable barcode answers an error with code 0 and a message naming the failure.
            Assert.Equal(0, ErrorCode(bad));
            Assert.Contains("Can't parse any type from barcode", (string)bad["error"]["message"]);
        }

        [Fact]
        public void AddMessage_OfAKiosk_IsPushedToNotificationClients()
        {
            using (var notifier = _f.Connect())
            {
                // AuthNotify with status 200 makes this connection a receiver of notify messages.
                Assert.Equal(200, (int)notifier.Result("AuthNotify", "t1", "Till")["status"]);
                // The sending kiosk gets null back, and the text reaches the notification client
                // with its code unchanged and a caption naming Kiosk 1.
                Assert.Equal(JTokenType.Null, _f.Kiosk.Result("AddMessage", "Printer is out of paper", 3).Type);
                var notify = notifier.Notification("notify");
                Assert.Equal((3, "Printer is out of paper", "Error: Kiosk 1"), ((int)notify["code"], (string)notify["message"], (string)notify["caption"]));
            }
        }

        [Fact]
        public void AuthorizeExternalClient_KnowsTheMarkingPluginOnly()
        {
            using (var client = _f.Connect())
            {
                Assert.Equal("OK", (string)client.Result("AuthorizeExternalClient", "t1", "Till", "SouchefMarkingPlugin")["status"]);
                // Only SouchefMarkingPlugin is accepted. Any other name answers -32603, the
                // JSON-RPC internal error code.
                Assert.Equal(-32603, ErrorCode(client.Call("AuthorizeExternalClient", "t1", "Till", "OtherPlugin")));
            }
        }

        /// <summary>
        /// Answers are queued first because the menu's dialogs read them in order once the button
        /// is pressed. The first answer picks the menu item and later ones answer its prompts: for
        /// example, 3 then 0 chooses repeat refund and then the first deleted kiosk order. Single
        /// throws unless the plugin has exactly one plugins-menu button.
        /// </summary>
        private void Cashier(params string[] answers)
        {
            foreach (var answer in answers) _f.State.QueueAnswer(answer);
            _f.State.PressButton(_f.State.GetButtons().Single(b => b.Place == ButtonPlace.PluginsMenu && b.Plugin == _f.Plugin.Name).Id);
        }

        [Fact]
        public void StopList_AmountAtOrBelowTheThreshold_TakesTheProductOffTheKiosks()
        {
            // A remaining amount of 2 is at or below the threshold, so Cola is pushed to the
            // kiosks as not allowed for sale. The notification is compared as compact JSON text.
            _f.State.SetRemainingAmount(Guid.Parse(Id(203)), 2);
            Assert.Equal($"[{{\"Id\":\"{Id(203)}\",\"AllowedForSale\":false}}]", _f.Kiosk.Notification("RemainingAmountsChanged").ToString(Newtonsoft.Json.Formatting.None));
            // Clearing the amount with null allows the product again.
            _f.State.SetRemainingAmount(Guid.Parse(Id(203)), null);
            Assert.True((bool)_f.Kiosk.Notification("RemainingAmountsChanged")[0]["AllowedForSale"]);
        }

        [Fact]
        public void CashierMenu_ReloadSettings_PushesTheChangedThemeToTheKiosk()
        {
            // The new rotation reaches the kiosk only after the cashier's reload settings (item
            // 1), both as a ThemeChanged push and in GetTheme.
            _f.SaveConfig(rotation: 180);
            Cashier("1");
            Assert.Equal(180, (int)_f.Kiosk.Notification("ThemeChanged")["rotation"]);
            Assert.Equal(180, (int)_f.Kiosk.Result("GetTheme")["rotation"]);
        }

        [Fact]
        public void CashierMenu_ReloadMenu_TakesTheNewHierarchy()
        {
            // Posts a hierarchy without the drinks group. Item 0 reloads the menu, but the reload
            // completes after the button returns, so the group count is polled.
            _f.PostHierarchy(drinks: false);
            Cashier("0");
            Assert.True(SpinWait.SpinUntil(() => _f.Kiosk.Result("GetDirectory")["groups"].Count() == 1, 20000));
            // Puts the drinks group back for the other tests.
            _f.PostHierarchy(drinks: true);
            Cashier("0");
            Assert.True(SpinWait.SpinUntil(() => _f.Kiosk.Result("GetDirectory")["groups"].Count() == 2, 20000));
        }

        [Fact]
        public void CashierMenu_ServiceModeAndReopenShift_AreSentToTheChosenKiosk()
        {
            // Item 5, kiosk 0, confirmed: the same answers toggle service mode, first blocking the
            // kiosk and then unblocking it.
            Cashier("5", "0", "ok");
            Assert.Equal(JTokenType.Null, _f.Kiosk.Notification("BlockTerminal").Type);
            Cashier("5", "0", "ok");
            Assert.Equal(JTokenType.Null, _f.Kiosk.Notification("UnblockTerminal").Type);

            _f.State.OpenCafeSession(_f.State.Data.Users[0].Id);
            // The opening notification is read here, before item 2 sends ReopenShift to kiosk 0.
            Assert.Equal("opening", (string)_f.Kiosk.Notification("CafeSessionChanged")["state"]);
            Cashier("2", "0");
            Assert.Equal(JTokenType.Null, _f.Kiosk.Notification("ReopenShift").Type);
        }

        [Fact]
        public void CashierMenu_BackupMenu_IsSelectedFromTheDatedBackups_UsedByReload_AndDisabled()
        {
            var data = Path.Combine(_f.Dir, "data", "ObriRel.Front.Kiosk");
            // The backup is dated today in dd-MM-yyyy. Its picture field is renamed so that Burger
            // loses its image, which tells the backup menu apart from the main one.
            var backup = Path.Combine(data, "Menu Backups", DateTime.Now.ToString("dd-MM-yyyy"), "lanviLorMenu_main.json");
            Directory.CreateDirectory(Path.GetDirectoryName(backup));
            File.WriteAllText(backup, File.ReadAllText(Path.Combine(data, "lanviLorMenu_main.json")).Replace("externalPictureUrl", "unusedUrl"));
            bool BurgerHasPicture() => _f.Kiosk.Result("GetDirectory")["products"].First(p => (string)p["id"] == Id(201))["media"]["defaultImage"] != null;

            Cashier("6", "0", "0", "0"); // select backup menu: main menu, the first date, the first file
            // Selecting a backup copies it over menuSchema.json, and the reload with item 0 then
            // uses that file.
            Assert.Equal(File.ReadAllText(backup), File.ReadAllText(Path.Combine(data, "menuSchema.json")));
            Cashier("0");
            Assert.True(SpinWait.SpinUntil(() => !BurgerHasPicture(), 20000));

            Cashier("9"); // disable backup menu: the item the menu shows while a backup is in use
            // Disabling deletes menuSchema.json, so the next reload goes back to the main menu and
            // Burger's picture returns.
            Assert.False(File.Exists(Path.Combine(data, "menuSchema.json")));
            Cashier("0");
            Assert.True(SpinWait.SpinUntil(BurgerHasPicture, 20000));
        }
    }
}
