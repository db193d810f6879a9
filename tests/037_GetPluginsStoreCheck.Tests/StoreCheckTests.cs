/*
 * Tests a store-check plugin by loading it into its own domain through PluginHost. Its
 * plugin.config is rewritten to point at a local RemoteServiceHost serving BackOfficeRestService,
 * and the tests assert on the host's log text, the host messages and the inventories the server
 * received. Each test instance gets a fresh temporary folder, host state loaded from HostData.json
 * and a log writer. Start must run before WaitLog or SendInventory, and Dispose tears down the
 * host, then the service, then the folder. Inventory is driven by running FillAndSend inside the
 * plugin domain, with the quantity passed through the domain's data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using FrontHost;
using Get.Plugins.StoreCheck.Model;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace Get.Plugins.StoreCheck.Tests
{
    /// <summary>The plugin runs in its own domain, started as FrontHost does, against the back-office replacement.</summary>
    public sealed class StoreCheckTests : IDisposable
    {
        /// <summary>
        /// A unique temporary folder per test instance, so runs never share the generated
        /// plugin.config; Start creates it and Dispose deletes it with everything in it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sc-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
        private readonly StringWriter _log = new StringWriter();
        private readonly PluginHost _host;
        private readonly RemoteServiceHost _service = new RemoteServiceHost(new BackOfficeRestService());
        private BackOfficeRestService Server => (BackOfficeRestService)_service.Service;
        private LoadedPlugin _plugin;

        public StoreCheckTests()
        {
            // The host output goes into _log through a synchronized wrapper, because the plugin
            // writes from its own threads while WaitLog reads the buffer from the test thread.
            _state.Output = TextWriter.Synchronized(_log);
            _host = new PluginHost(_state, _dir);
        }

        public void Dispose()
        {
            // The plugin host is disposed before the service, so the plugin stops while its server
            // still answers; the folder is deleted last.
            _host.Dispose();
            _service.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Copies the plugin's shipped .config into the temp folder with three text replacements:
        /// the default local address becomes the service's BaseUrl, the password value becomes the
        /// given password and the store value becomes the given store. A replacement whose search
        /// text is absent leaves the file as it was at that spot.
        /// </summary>
        private void Start(string password = BackOfficeRestService.Password, string store = "b0000000-0000-4000-8000-000000000031")
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Get.Plugins.StoreCheck.dll");
            var config = Path.Combine(_dir, "plugin.config");
            Directory.CreateDirectory(_dir);
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:5040/", _service.BaseUrl)
                .Replace("<value>" + BackOfficeRestService.Password + "<", "<value>" + password + "<")
                .Replace("<value>b0000000-0000-4000-8000-000000000031<", "<value>" + store + "<"));
            _plugin = _host.Load(plugin, config);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        private void WaitLog(string text)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, then asserts, so a missing line
            // fails the test instead of passing unnoticed.
            for (var i = 0; i < 300 && !_log.ToString().Contains(text); i++) Thread.Sleep(100);
            Assert.Contains(text, _log.ToString());
        }

        /// <summary>Fills the inventory form in the plugin's domain, sets the quantities (none where "quantity" is null) and sends it.</summary>
        private void SendInventory(double? quantity)
        {
            WaitLog("AssemblyCharts update is completed."); // the start's refresh shares the client's session key
            // Only the value crosses the domain boundary; FillAndSend reads it back with GetData,
            // and a null stays null there.
            _plugin.Domain.SetData("quantity", quantity);
            // FillAndSend is a static method that takes no parameters, so its input has to come
            // from the domain data set just above.
            _plugin.Domain.DoCallBack(FillAndSend);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        private static void FillAndSend()
        {
            var viewModel = new ViewModel();
            viewModel.FillInventoryForm();
            // Every line of the filled form gets the same quantity, so 2.5 here gives
            // amountContainer 2.5 on both sent products.
            foreach (var item in viewModel.Data) item.ActualQuantity = (double?)AppDomain.CurrentDomain.GetData("quantity");
            viewModel.SendInventoryHandler();
        }

        [Fact]
        public void Start_RefreshesTheAssemblyChartCache()
        {
            Start();
            WaitLog("AssemblyCharts update is completed. 1 assemblyCharts and 2 chartsProducts was received.");
            // No session is left open, so each login made during the start's refresh was followed
            // by a logout.
            Assert.Empty(Server.Sessions);
        }

        [Fact]
        public void ExpiredChart_IsLeftOutOfTheCache()
        {
            // Setting the first chart's end date to yesterday expires it, so the refresh reports
            // zero charts and zero products.
            Server.Charts[0]["dateTo"] = DateTime.Now.AddDays(-1).ToString("s");
            Start();
            WaitLog("AssemblyCharts update is completed. 0 assemblyCharts and 0 chartsProducts was received.");
        }

        [Fact]
        public void TwoDishesSharingAnIngredient_EachKeepItInTheCache()
        {
            // The clone gets a new id, another assembled product and loses its second item. The
            // original has 2 products and the clone 1, so the shared ingredient is counted for
            // both: 2 charts and 3 products.
            var fries = (JObject)Server.Charts[0].DeepClone();
            fries["id"] = Guid.NewGuid().ToString();
            fries["assembledProductId"] = "5e2d0000-0000-4000-8000-000000000202";
            ((JArray)fries["items"]).RemoveAt(1);
            Server.Charts.Add(fries);
            Start();
            WaitLog("AssemblyCharts update is completed. 2 assemblyCharts and 3 chartsProducts was received.");
        }

        [Fact]
        public void WrongPassword_FailsThePing_AndLeavesTheCacheAsItWas()
        {
            Start(password: "wrong");
            WaitLog("Ping failed. AssemblyCharts will not be updated.");
        }

        [Fact]
        public void Inventory_IsSentToTheStore()
        {
            Start();
            SendInventory(2.5);
            Assert.Contains(_state.Messages, m => m.StartsWith("notification: Inventory INV-0001 was successfully upload on server!"));
            var items = Server.Inventories.Single().Descendants("item").ToList();
            Assert.Equal(new[] { "5e2d0000-0000-4000-8000-000000000201", "5e2d0000-0000-4000-8000-000000000202" }, items.Select(i => i.Element("productId").Value));
            Assert.All(items, i => Assert.Equal("2.5", i.Element("amountContainer").Value));
        }

        [Fact]
        public void Inventory_WithoutQuantities_OrForAnUnknownStore_IsNotAccepted()
        {
            // Guid.Empty as the store makes both sends fail: null quantities throw inside the
            // handler, quantity 1 ends in the error notification, and no inventory is stored
            // either way.
            Start(store: Guid.Empty.ToString());
            SendInventory(null);
            Assert.Contains("Got exception in SendInventoryHandler", _log.ToString());
            SendInventory(1);
            Assert.Contains(_state.Messages, m => m.StartsWith("error: Can't send inventory, for more details look plugin log!"));
            Assert.Empty(Server.Inventories);
        }
    }
}
