/*
 * Tests a bouquet plugin loaded into its own domain against a subclass of BackOfficeRestService
 * that can refuse assembly charts. Jobs run in the plugin's domain through InPlugin. Arguments go
 * in as key-value domain data, a static job reads them with Arg and reaches the plugin's types by
 * reflection through T, Call, Set and Get, and results are written back to domain data that the
 * test reads once the host is idle. The builder view model is created without running its
 * constructor and wired up by hand. Answers to the plugin's prompts are queued on the host state
 * before each job, and printed output is checked through messages starting with print:.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using FrontHost;
using Newtonsoft.Json.Linq;
using RemoteServices;
using Resto.Front.Api.Host;
using Xunit;

namespace SymeVo.RalreRex.Tests
{
    /// <summary>
    /// The plugin runs in its own domain, started as FrontHost does, against the back-office replacement.
    /// The bouquet windows are WPF (not under Mono): their view models are driven in the plugin's domain
    /// with what the window would pass (the host's view manager, the clicked item), built without the
    /// WPF collection view their constructors set up.
    /// </summary>
    public sealed class RalreRexTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "rr-" + Guid.NewGuid().ToString("N"));
        private readonly HostState _state;
        private readonly StringWriter _log = new StringWriter();
        private readonly PluginHost _host;
        private readonly RemoteServiceHost _service = new RemoteServiceHost(new BackOffice());
        private BackOffice Server => (BackOffice)_service.Service;
        private LoadedPlugin _plugin;

        /// <summary>The back-office replacement, refusing assembly charts while FailCharts is set.</summary>
        private sealed class BackOffice : BackOfficeRestService
        {
            public bool FailCharts;
            /// <summary>
            /// While FailCharts is set, any request whose path contains assemblyCharts/save gets an
            /// ERROR answer with one items error; all other requests, and all requests while the
            /// flag is clear, go to the base handler.
            /// </summary>
            public override Response Handle(Request r) => FailCharts && r.Path.Contains("assemblyCharts/save")
                ? Response.Json(new { result = "ERROR", errors = new[] { new { value = "items", code = "Server error" } }, response = (object)null })
                : base.Handle(r);
        }

        public RalreRexTests()
        {
            // The host data holds the flowers the test bouquet and the test label look up by article.
            Directory.CreateDirectory(_dir);
            // The folder is created before the state is loaded, so it already exists when Start
            // writes the config.
            _state = HostState.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HostData.json"));
            _state.Output = TextWriter.Synchronized(_log);
            _host = new PluginHost(_state, _dir);
        }

        public void Dispose()
        {
            _host.Dispose();
            _service.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Only the service address and the password are replaced in the copied config; the store
        /// value stays as shipped.
        /// </summary>
        private void Start(string password = BackOfficeRestService.Password)
        {
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SymeVo.RalreRex.dll");
            var config = Path.Combine(_dir, "plugin.config");
            File.WriteAllText(config, File.ReadAllText(plugin + ".config").Replace("http://127.0.0.1:5040/", _service.BaseUrl)
                .Replace("<value>" + BackOfficeRestService.Password + "<", "<value>" + password + "<"));
            _plugin = _host.Load(plugin, config);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        private void Press(string caption)
        {
            // Single fails the test if no caption, or more than one, contains the given text.
            _state.PressButton(_state.GetButtons().Single(b => b.Caption.Contains(caption)).Id);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        /// <summary>
        /// All print messages joined by newlines, so one Contains can search every printed line.
        /// </summary>
        private string Prints => string.Join("\n", _state.Messages.Where(m => m.StartsWith("print:")));

        /// <summary>Runs a job in the plugin's domain with its arguments (key, value ...).</summary>
        private void InPlugin(CrossAppDomainDelegate job, params object[] args)
        {
            // args must come in pairs, key then value, e.g. "name", "Весна", "flowers", "Роза";
            // each pair becomes one data slot of the plugin domain.
            for (var i = 0; i < args.Length; i += 2) _plugin.Domain.SetData((string)args[i], args[i + 1]);
            // The job runs synchronously in the plugin domain; WaitIdle then waits for any host
            // work the job started.
            _plugin.Domain.DoCallBack(job);
            Assert.True(_state.WaitIdle(TimeSpan.FromSeconds(30)));
        }

        // ---- in the plugin's domain ----
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// These helpers run inside the plugin domain, so Arg reads the data that InPlugin set
        /// there.
        /// </summary>
        private static object Arg(string name) => AppDomain.CurrentDomain.GetData(name);
        /// <summary>
        /// Resolves a type under the SymeVo.RalreRex namespace in that assembly and throws if it is
        /// missing, so a renamed type fails the test at once.
        /// </summary>
        private static Type T(string name) => Type.GetType("SymeVo.RalreRex." + name + ", SymeVo.RalreRex", true);
        /// <summary>
        /// The method is looked up by name alone with all binding flags, so an overloaded name
        /// makes GetMethod throw AmbiguousMatchException.
        /// </summary>
        private static object Call(object vm, string method, params object[] args) => vm.GetType().GetMethod(method, All).Invoke(vm, args);
        private static void Set(object vm, string member, object value)
        {
            // A property wins if one has the name; otherwise the member is taken as a field, and a
            // missing field makes SetValue throw on null.
            if (vm.GetType().GetProperty(member, All) is PropertyInfo p) p.SetValue(vm, value); else vm.GetType().GetField(member, All).SetValue(vm, value);
        }
        /// <summary>
        /// Builds a ConsoleViewManager over the domain's host state through a constructor that may
        /// be non-public, giving the view models the host's view manager as the window would.
        /// </summary>
        private static object ViewManager() => Activator.CreateInstance(Type.GetType("Resto.Front.Api.Host.ConsoleViewManager, Resto.Front.Api", true), All, null, new object[] { PluginDomain.Current.State }, null);

        /// <summary>The builder as its constructor sets it up (the WPF product list view left out).</summary>
        private static object Builder(string state, object bouquet = null)
        {
            // GetUninitializedObject skips the constructor and leaves every field at its default,
            // so the steps below set everything the jobs rely on: view manager, view state, the
            // initial name, an observable item list and its change handler.
            var vm = FormatterServices.GetUninitializedObject(T("WPFs.BouquetBuilder.BouquetBuilderViewModel"));
            Set(vm, "_viewManager", ViewManager());
            Set(vm, "_bouquetBuilderViewState", Enum.Parse(T("WPFs.Enums.BouquetBuilderViewState"), state));
            Set(vm, "BouquetName", "Введите название букета");
            var items = (INotifyCollectionChanged)Activator.CreateInstance(typeof(ObservableCollection<>).MakeGenericType(T("WPFs.BouquetBuilder.BouquetBuilderModel")));
            Set(vm, "BouquetItems", items);
            // OnResultSumChanged is bound to this view model and hooked to the list, so each added
            // or removed item runs it; CreateDelegate throws if no method of that name fits the
            // handler.
            items.CollectionChanged += (NotifyCollectionChangedEventHandler)Delegate.CreateDelegate(typeof(NotifyCollectionChangedEventHandler), vm, "OnResultSumChanged");
            // Without a bouquet the builder is left as it is for creating; with one it takes the
            // bouquet's name, loads its stored items and selects it.
            if (bouquet == null) return vm;
            Set(vm, "BouquetName", Get(bouquet, "Name"));
            Call(vm, "GetExistedBouquetItemsFromDb", bouquet);
            Set(vm, "_selectedBouquetModel", bouquet);
            return vm;
        }
        private static object Get(object o, string p) => o.GetType().GetProperty(p, All).GetValue(o);
        /// <summary>
        /// Builds a BouquetModel from the given id and the name of the first stored bouquet, so at
        /// least one bouquet must already be stored.
        /// </summary>
        private static object Bouquet(Guid id) => Activator.CreateInstance(T("WPFs.Bouquets.BouquetModel"), id, (string)((IEnumerable)T("DB.FlowerShopDb").GetMethod("GetAll", All).Invoke(null, null)).Cast<object>().Select(b => Get(b, "Name")).First());
        private static object MenuItem(string name)
            => ((IEnumerable)T("Helpers.ProductsHelper").GetProperty("ActiveProducts", All).GetValue(null)).Cast<object>().First(i => (string)Get(i, "Name") == name);

        /// <summary>Create: name the bouquet, click two flowers (amounts from the queued answers), create and print.</summary>
        private static void CreateBouquet()
        {
            var vm = Builder("CreateBouquet");
            Call(vm, "OnTextBoxBouquetNameClick", (object)null);
            Set(vm, "BouquetName", Arg("name"));
            // Empty entries are skipped, so an empty flowers argument clicks nothing; each click
            // takes its amount from the next queued answer.
            foreach (var flower in ((string)Arg("flowers")).Split(',').Where(f => f != "")) Call(vm, "OnProductsItemClicked", MenuItem(flower));
            Call(vm, "CreateAndPrint", (object)null);
        }

        /// <summary>Edit: open the stored bouquet, change the first line's amount (queued answer), save and print.</summary>
        private static void EditBouquet()
        {
            var vm = Builder("UpdateBouquet", Bouquet((Guid)Arg("id")));
            // The first item's amount click takes the next queued answer as its new amount.
            Call(vm, "OnTextBoxBouquetProductAmountClick", ((IEnumerable)Get(vm, "BouquetItems")).Cast<object>().First());
            Call(vm, "CreateAndPrint", (object)null);
        }

        /// <summary>
        /// The bouquet list (its view model holds a WPF window field, so Mono can't load it): the listed
        /// bouquets, then what its Print or Delete does with the selected one, through the same calls.
        /// </summary>
        private static void ListCommand()
        {
            var db = T("DB.FlowerShopDb");
            // Only bouquets whose chart was created are listed; their names are joined by | into
            // listed, so an empty list gives an empty string.
            var listed = ((IEnumerable)db.GetMethod("GetAll", All).Invoke(null, null)).Cast<object>().Where(b => (bool)Get(b, "AssemblyChartCreated")).ToList();
            AppDomain.CurrentDomain.SetData("listed", string.Join("|", listed.Select(b => Get(b, "Name"))));
            if ((string)Arg("command") == "list") return;
            // Print and Delete need exactly one listed bouquet, since Single throws otherwise.
            var id = (Guid)Get(listed.Single(), "Id");
            // The second slot receives TryGet's out value, which Print then passes to
            // PrintBouquetInfo.
            var args = new object[] { id, null };
            if ((string)Arg("command") == "Print" && (bool)db.GetMethod("TryGet", All).Invoke(null, args))
                T("Helpers.PrintHelper").GetMethod("PrintBouquetInfo", All).Invoke(null, new[] { args[1] });
            // Delete first asks an OK/Cancel popup, answered from the queue. On OK the product is
            // fetched; if it isn't deleted yet, a null from DeleteBouquet ends the job before the
            // stored record is removed.
            if ((string)Arg("command") == "Delete" && Resto.Front.Api.UI.ViewManagerExtensions.ShowOkCancelPopup((Resto.Front.Api.UI.IViewManager)ViewManager(), "SymeVo.RalreRex", "Удалить букет?", "Да", "Нет"))
            {
                var api = T("Api.ApiClient").GetProperty("Instance", All).GetValue(null);
                var task = Call(api, "GetProductById", id);
                // Reading Result blocks until the product request has finished.
                var product = task.GetType().GetProperty("Result").GetValue(task);
                if (!(bool)Get(product, "Deleted") && T("Handlers.BouquetHandler").GetMethod("DeleteBouquet", All).Invoke(null, new object[] { id }) == null) return;
                db.GetMethod("Remove", All).Invoke(null, new object[] { id });
            }
        }

        /// <summary>Tax categories and product groups read at the same time, as the start's checks and the update timer do.</summary>
        private static void Overlapping()
        {
            var api = T("Api.ApiClient").GetProperty("Instance", All).GetValue(null);
            // Twenty calls alternate between the two reads and all start before any is awaited, so
            // they overlap; each null result is counted into nulls.
            var tasks = Enumerable.Range(0, 20).Select(i => (System.Threading.Tasks.Task)Call(api, i % 2 == 0 ? "GetTaxCategory" : "GetProductGroups")).ToArray();
            System.Threading.Tasks.Task.WaitAll(tasks);
            AppDomain.CurrentDomain.SetData("nulls", tasks.Count(t => t.GetType().GetProperty("Result").GetValue(t) == null));
        }

        // ---- jobs ----
        [Fact]
        public void Start_ChecksTheSettingsAgainstTheServer_RegistersTheButtons_AndReadsTheSellableProducts()
        {
            Start();
            Assert.Contains(_state.Messages, m => m.StartsWith("notification: SymeVo.RalreRex - успешно запущен."));
            // The plugin registers five buttons.
            Assert.Equal(5, _state.GetButtons().Count(b => b.Plugin == "SymeVo.RalreRex"));
            Assert.Empty(Server.Sessions); // every login was followed by a logout
            // The products are read after the start has gone idle, so the log is polled for up to
            // about 10 seconds.
            for (var i = 0; i < 100 && !_log.ToString().Contains("products founded"); i++) Thread.Sleep(100);
            Assert.Contains("14 products founded.", _log.ToString());
        }

        [Fact]
        public void CreateBouquet_SavesProductAndChart_StoresAndPrintsIt_ThenEditPrintAndDelete()
        {
            Start();
            // The two amounts are used in click order: 3 for Роза and 2.5 for Тюльпан.
            _state.QueueAnswer("decimal:3");
            _state.QueueAnswer("decimal:2.5");
            InPlugin(CreateBouquet, "name", "Весна", "flowers", "Роза,Тюльпан");
            var product = Server.Products.Values.Single();
            // The price 676.25 is the sum of both lines. The edit raises the first line from 3 to
            // 5 and the price by 300 to 976.25, i.e. 150 per rose, which leaves 226.25 for 2.5
            // tulips.
            Assert.Equal(new object[] { "Весна", 676.25m, false }, new object[] { (string)product["name"], (decimal)product["defaultSalePrice"], (bool)product["deleted"] });
            Assert.Equal(new[] { 3m, 2.5m }, Server.Charts.Single(c => (string)c["assembledProductId"] == (string)product["id"])["items"].Select(i => (decimal)i["amountIn"]));
            Assert.Contains("<f2>Весна</f2>", Prints);
            Assert.Contains("<f0>x2.5</f0>", Prints);

            var id = Guid.Parse((string)product["id"]);
            _state.QueueAnswer("decimal:5");
            InPlugin(EditBouquet, "id", id);
            Assert.Equal(976.25m, (decimal)product["defaultSalePrice"]); // 5 roses and 2.5 tulips
            Assert.Equal(5m, (decimal)Server.Charts.Single(c => (string)c["assembledProductId"] == (string)product["id"])["items"][0]["amountIn"]);
            Assert.Contains(_state.Messages, m => m.StartsWith("popup: Обновление букета успешно завершено."));

            // Messages are cleared so the print checks below see only the list's Print, with the
            // edited amount x5.
            _state.Messages.Clear();
            InPlugin(ListCommand, "command", "Print");
            Assert.Equal("Весна", _plugin.Domain.GetData("listed"));
            Assert.Contains("<f0>x5</f0>", Prints);

            // The queued ok confirms the delete popup; the product is then marked deleted, and
            // with its stored record removed the list comes back empty.
            _state.QueueAnswer("ok");
            InPlugin(ListCommand, "command", "Delete");
            Assert.True((bool)product["deleted"]);
            InPlugin(ListCommand, "command", "list");
            Assert.Equal("", _plugin.Domain.GetData("listed"));
        }

        [Fact]
        public void EditBouquet_ARefusedChart_KeepsTheProductAndItsStoredRecord()
        {
            Start();
            _state.QueueAnswer("decimal:3");
            InPlugin(CreateBouquet, "name", "Весна", "flowers", "Роза");
            var product = Server.Products.Values.Single();
            // From here chart saves are refused, so the edit fails; the product must stay
            // undeleted and its stored record listed.
            Server.FailCharts = true;
            _state.QueueAnswer("decimal:5");
            InPlugin(EditBouquet, "id", Guid.Parse((string)product["id"]));
            Assert.False((bool)product["deleted"]);
            InPlugin(ListCommand, "command", "list");
            Assert.Equal("Весна", _plugin.Domain.GetData("listed"));
        }

        [Fact]
        public void TestBouquet_CreatesTheFixedBouquet_WithAFreeFiveDigitArticle_AndPrintsIt()
        {
            Start();
            Press("тестовый букет");
            var product = Server.Products.Values.Single();
            // With no products stored the test bouquet gets article 10000 and price 351, and its
            // chart has three items.
            Assert.Equal(new object[] { "Букет №1", "10000", 351m }, new object[] { (string)product["name"], (string)product["num"], (decimal)product["defaultSalePrice"] });
            Assert.Equal(3, Server.Charts.Single(c => (string)c["assembledProductId"] == (string)product["id"])["items"].Count());
            Assert.Contains("<f2>Букет №1</f2>", Prints);
        }

        [Fact]
        public void TestLabel_PrintsTheFixedLabel_OfArticle06288()
        {
            Start();
            Press("тестовая этикетка");
            Assert.Contains("<f2>Букет весенний</f2>", Prints);
            Assert.Contains("<f0>Тюльпан</f0>", Prints);
            // The label is only printed; no product is saved.
            Assert.Empty(Server.Products);
        }

        [Fact]
        public void OverlappingCalls_EachUseTheirOwnSession()
        {
            Start();
            InPlugin(Overlapping);
            // No null result and no open session mean every overlapping call got its answer and
            // logged out.
            Assert.Equal(0, _plugin.Domain.GetData("nulls"));
            Assert.Empty(Server.Sessions);
        }

        // ---- rules and error paths ----
        [Fact]
        public void WrongPassword_FailsThePingCheck_AndShutsThePluginDown()
        {
            Start(password: "wrong");
            Assert.Contains(_state.Messages, m => m.StartsWith("error: Wrong login or password"));
            // After the failed check the plugin asks the host to shut it down.
            Assert.Contains(_state.Messages, m => m.StartsWith("host: the plugin asked to be shut down"));
        }

        [Fact]
        public void Builder_RefusesAnEmptyBouquet_AndAmountsOver10000()
        {
            Start();
            // The amount 10001 is refused with a popup, so the click adds no line; creating then
            // refuses the empty bouquet and nothing is saved.
            _state.QueueAnswer("decimal:10001");
            InPlugin(CreateBouquet, "name", "Весна", "flowers", "Роза");
            Assert.Contains(_state.Messages, m => m.StartsWith("popup: Вы пытаетесь создать букет с количеством, превышающим максимально допустимое (10000)"));
            Assert.Contains(_state.Messages, m => m.StartsWith("popup: Укажите состав букета перед созданием."));
            Assert.Empty(Server.Products);
        }
    }
}
