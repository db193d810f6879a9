/*
 * Tests a marking plugin that PluginHost loads from its own folder, with MarkingService serving
 * dishes over HTTP and a getExternalData handler, registered under "kioskPlugin", catching what
 * the plugin pushes. The constructor adjusts the HostState: Water gets a barcode, and a new Lager
 * product gets a draught dish and keg on the service. Each test then calls Start, which writes a
 * rewritten .dll.config and loads the plugin. Batches of type "gtins" go into _received, and Next
 * takes one keyed by product id; Dispose stops the host and the service and deletes the temp
 * folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrontHost;
using Get.Component.ExternalOperations.Helpers;
using Get.Component.ExternalOperations.Models;
using Get.KioskData.DTOs;
using Newtonsoft.Json;
using RemoteServices;
using Resto.Front.Api;
using Resto.Front.Api.Host;
using Xunit;

namespace ObriRel.MarkingExternalOperation.Tests
{
    /// <summary>The params of getExternalData as the kiosk plugin (002) reads them.</summary>
    public class ExternalDataOperationRequest<T>
    {
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("data")] public T Data { get; set; }
    }

    /// <summary>
    /// The plugin as FrontHost starts it, against the DxBx replacement; a stand-in of the kiosk
    /// plugin's getExternalData, registered in this domain through the host, records what arrives.
    /// </summary>
    public sealed class MarkingTests : IDisposable
    {
        private static readonly Guid Cola = Guid.Parse("5e2d0000-0000-4000-8000-000000000203");
        private static readonly Guid Water = Guid.Parse("5e2d0000-0000-4000-8000-000000000204");
        /// <summary>
        /// A new id for each test instance; the constructor adds it both as a host product and as a
        /// draught dish on the service, which links the two sides by this id.
        /// </summary>
        private static readonly Guid Lager = Guid.NewGuid();

        private readonly MarkingService _api = new MarkingService();
        private RemoteServiceHost _server;
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "mk-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly PluginHost _host;
        /// <summary>
        /// Filled by the getExternalData handler whenever the plugin calls out, and drained by
        /// Next, which blocks for one batch.
        /// </summary>
        private readonly BlockingCollection<List<ExternalFiscalData>> _received = new BlockingCollection<List<ExternalFiscalData>>();

        public MarkingTests()
        {
            _server = new RemoteServiceHost(_api);
            _state.Output = TextWriter.Null;
            // Single throws unless HostData.json holds exactly one product with this id. Water's
            // 13-digit barcode is expected at the kiosk as the 14-digit GTIN 04601234000204.
            var water = _state.Data.Products.Single(p => p.Id == Water);
            water.Barcodes = new List<string> { "4601234000204" };
            water.Marking = new ProductMarking { OuterEanCode = "22 01" };
            _state.Data.Products.Add(new Product { Id = Lager, Name = "Lager", Price = 200 });
            _api.Dishes.Add(new MarkingService.Dish
            {
                Id = Lager, Kind = "draft", Volume = 0.5m,
                Taps = { new MarkingService.Tap { Keg = new MarkingService.Keg { PublicId = Guid.NewGuid(), Gtin = "04601234000999", Cis = "0104601234000999215abc" } } },
            });
            _host = new PluginHost(_state, _dir);
            new PluginDomain().Attach(_state, "kiosk", Path.Combine(_dir, "kiosk"), Path.Combine(_dir, "kiosk-config"));
            PluginContext.Operations.RegisterExternalOperation("kioskPlugin", "getExternalData", call =>
            {
                // The call's bytes hold an ExternalOperationRequest whose Params is the
                // type-and-data envelope above, with the data as a list of ExternalFiscalData.
                var request = call.data.ConvertByteArrayToType<ExternalOperationRequest<ExternalDataOperationRequest<List<ExternalFiscalData>>>>();
                if (request.Params.Type == "gtins") _received.Add(request.Params.Data);
                return ExternalOperationResponse<object>.Success(new { status = "Success" }, "kioskPlugin").ConvertToByteArray();
            });
        }

        public void Dispose()
        {
            _host.Dispose();
            _server.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>Starts the plugin from a folder of its own: it rewrites its .dll.config when it moves the settings.</summary>
        private string Start(string apiKey = MarkingService.ApiKey, bool kegsFromService = true)
        {
            var folder = Path.Combine(_dir, "plugin");
            Directory.CreateDirectory(folder);
            // File.Copy does not overwrite, so Start can run only once per test instance; a second
            // call would find the files already there and throw.
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var plugin = Path.Combine(folder, "ObriRel.MarkingExternalOperation.dll");
            // The URL becomes the running server's BaseUrl and the API key is swapped. Every
            // "<value>60</value>" becomes 1, which is how the first test finds CheckUpdatesTimer
            // at 1. UseKegsDxB takes the bool's text, "True" or "False".
            File.WriteAllText(plugin + ".config", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.MarkingExternalOperation.dll.config"))
                .Replace("http://127.0.0.1:9028/", _server.BaseUrl).Replace(MarkingService.ApiKey, apiKey).Replace("<value>60</value>", "<value>1</value>")
                .Replace("UseKegsDxB\" serializeAs=\"String\"><value>True", "UseKegsDxB\" serializeAs=\"String\"><value>" + kegsFromService));
            _host.Load(plugin);
            return plugin + ".config";
        }

        private Dictionary<Guid, ExternalFiscalData> Next()
        {
            // TryTake waits up to 20 s, and an empty wait fails the test, so callers never get a
            // null batch. ToDictionary throws on a repeated or unparsable ProductId.
            Assert.True(_received.TryTake(out var data, TimeSpan.FromSeconds(20)), "nothing arrived");
            return data.ToDictionary(d => Guid.Parse(d.ProductId));
        }

        [Fact]
        public void MarkedProductsReachTheKiosk_ChangesFollow_AndSettingsAreMoved()
        {
            var config = Start();
            var data = Next();
            Assert.Equal(new[] { Cola, Water, Lager }.OrderBy(g => g), data.Keys.OrderBy(g => g)); // Fries has no GTIN
            // Cola's GTIN comes from the service with unit "0". Lager's keg gives unit "41" and
            // carries its CIS and the 0.5 dish volume.
            Assert.Equal(("04601234000203", "0"), (data[Cola].FicscalTags.Gtin.Value, data[Cola].FicscalTags.Unit.Value));
            Assert.Equal("04601234000204", data[Water].FicscalTags.Gtin.Value); // the host's barcode, to 14 digits
            Assert.Equal(("04601234000999", "41", "0104601234000999215abc", 0.5m), (data[Lager].FicscalTags.Gtin.Value, data[Lager].FicscalTags.Unit.Value, data[Lager].Cis, data[Lager].Volume));

            // The dish list is changed under a lock on _api; with the update timer at 1, a later
            // batch is expected to carry the new GTIN.
            lock (_api) _api.Dishes.First(d => d.Id == Cola).Gtin = "04601234000777";
            // Each attempt calls Next, which blocks up to 20 s, so SpinWaitFor looks at up to five
            // successive batches for the new GTIN.
            Assert.True(SpinWaitFor(() => Next()[Cola].FicscalTags.Gtin.Value == "04601234000777"));

            Assert.DoesNotContain("<setting ", File.ReadAllText(config));
            var settings = File.ReadAllText(Directory.GetFiles(_dir, "PluginSettings.json", SearchOption.AllDirectories).Single());
            Assert.Contains("\"CheckUpdatesTimer\": 1", settings);
            Assert.Contains(_server.BaseUrl, settings);
        }

        [Fact]
        public void ServiceDown_TheCacheIsSent()
        {
            Start();
            Next();
            _server.Dispose();
            // Batches sent before the service went down are drained first. The count of 3 (Cola,
            // Water, Lager) is then checked on a batch sent after it.
            while (_received.TryTake(out _)) { }
            Assert.Equal(3, Next().Count);
        }

        [Fact]
        public void WrongApiKey_NothingIsSentWithoutCache()
        {
            Start("wrong-key");
            // Four seconds pass with no batch, while the service's log still shows the plugin's
            // request for the bottled dishes.
            Assert.False(_received.TryTake(out _, TimeSpan.FromSeconds(4)));
            Assert.Contains(_api.Received, r => r.Path.EndsWith("dishes/beer/bottled"));
        }

        [Fact]
        public void TapsOfTheTillsAlcoholStorageStandForTheirProducts()
        {
            // The storage of the till's alcohol marking plugin, under the application data folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
            // On Unix-like systems .NET resolves SpecialFolder.ApplicationData from
            // XDG_CONFIG_HOME, so with the variable set above this folder falls under _dir.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iiko", "CashServer", "EntitiesStorage", "Plugins", "Resto.Front.Api.AlcoholMarkingPlugin.1");
            Directory.CreateDirectory(folder);
            using (var db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(folder, "AlcoholMarkingPluginStorage.sdf")))
            {
                db.Open();
                var command = db.CreateCommand();
                // Four rows: Cola with a mark holding a colon, a row with no product, Water with
                // volume 1.5, and Water again with the four-character mark "0104". Cola's expected
                // GTIN 04601234000888 is the fourteen digits after the leading "01" of its mark.
                command.CommandText = $"CREATE TABLE Tap (Id TEXT, ProductId TEXT, CommodityMark TEXT, Volume TEXT); INSERT INTO Tap VALUES ('{Guid.NewGuid()}', '{Cola}', '0104601234000888215x:y', '1'), ('{Guid.NewGuid()}', NULL, '0104601234000999215zz', '1'), ('{Guid.NewGuid()}', '{Water}', '0104601234000777215w', '1.5'), ('{Guid.NewGuid()}', '{Water}', '0104', '1')";
                command.ExecuteNonQuery();
            }
            // With kegsFromService false, UseKegsDxB is written as False, and the expected taps
            // are those of this SQLite storage.
            Start(kegsFromService: false);
            var data = Next();
            Assert.Equal(new[] { Cola, Water }.OrderBy(g => g), data.Keys.OrderBy(g => g)); // no draught dishes asked for
            Assert.Equal(("04601234000888", "41", @"0104601234000888215x\:y", 1m), (data[Cola].FicscalTags.Gtin.Value, data[Cola].FicscalTags.Unit.Value, data[Cola].Cis, data[Cola].Volume));
            Assert.Equal(1.5m, data[Water].Volume); // a fractional volume, beside a row with a short mark
        }

        private static bool SpinWaitFor(Func<bool> condition)
        {
            // There is no sleep between attempts: the wait comes from the condition itself, here
            // Next blocking for each batch.
            for (var i = 0; i < 5; i++) if (condition()) return true;
            return false;
        }
    }
}
