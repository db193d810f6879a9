using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FrontHost;
using Newtonsoft.Json;
using ObriRel.SouchiefMarking.WPF.View;
using ObriRel.SouchiefMarking.WPF.ViewModel;
using CookContainer = ObriRel.SouschefMarking.DependencyInjectionContainer; // not the kiosk plugin's
using RemoteServices;
using Resto.Front.Api.Host;

namespace ObriRel.Front.Kiosk.Tests
{
    /// <summary>
    /// One host as FrontHost starts it: the marking plugin 028 (against the DxBx replacement, sending every
    /// second), then the kiosk plugin 002 with UseExternalMarkingPlugin (its cheque processor for all orders),
    /// then the cook's marking plugin 033 connected to 002's websocket. Water is a marked product of the till
    /// (GTIN 04601234000204 from its barcode); the DxBx service sells Cola as bottled beer with its barcode's
    /// GTIN and Fries as a draught drink of 0.5 from a keg (GTIN 04601234000888).
    /// </summary>
    public sealed class MarkingFixture : KioskFixture
    {
        public const string ColaGtin = "04601234567893";
        public readonly RemoteServiceHost Dxbx = RemoteServiceHost.Start("marking");
        public LoadedPlugin Cook;

        public MarkingFixture()
        {
            var config = Path.Combine(Dir, "033.config");
            var plugin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.SouschefMarking.dll");
            File.WriteAllText(config, "<configuration><configSections><sectionGroup name=\"applicationSettings\" type=\"System.Configuration.ApplicationSettingsGroup, System\">"
                + "<section name=\"ObriRel.SouchiefMarking.Properties.Settings\" type=\"System.Configuration.ClientSettingsSection, System\" /></sectionGroup></configSections>"
                + $"<applicationSettings><ObriRel.SouchiefMarking.Properties.Settings><setting name=\"WebSocketServerAddress\" serializeAs=\"String\"><value>ws://127.0.0.1:{Port}/</value></setting>"
                + "</ObriRel.SouchiefMarking.Properties.Settings></applicationSettings></configuration>");
            Cook = Host.Load(plugin, config);
            Cook.Domain.DoCallBack(CookAtWindows.Install);
            State.ShowOrder(null);
            if (!SpinWait.SpinUntil(() => State.Messages.ToArray().Any(m => m.Contains("Подключение к серверу успешно!")), 30000) || !HasGtin(Id(203), ColaGtin, 120))
                throw new TimeoutException("the marking plugins did not meet the kiosk plugin");
        }

        protected override void StartOtherPlugins()
        {
            var water = State.Data.Products.Single(p => p.Id == Guid.Parse(Id(204)));
            water.Barcodes = new List<string> { "04601234000204" };
            water.Marking = new ProductMarking { OuterEanCode = "0460000000004", IsMarked = true };
            var dishes = ((MarkingService)Dxbx.Service).Dishes;
            dishes.Clear();
            dishes.Add(new MarkingService.Dish { Id = Guid.Parse(Id(203)), Kind = "bottled", Gtin = ColaGtin });
            dishes.Add(new MarkingService.Dish { Id = Guid.Parse(Id(202)), Kind = "draft", Volume = 0.5m, Taps = { new MarkingService.Tap { Keg = new MarkingService.Keg { Gtin = "04601234000888", Cis = "0104601234000888215keg" } } } });

            ChangeKioskSettings(kiosk => kiosk["UseExternalMarkingPlugin"] = kiosk["UseChequeTaskProcessorForAllOrders"] = true);
            var marking = Path.Combine(Dir, "config", "ObriRel.MarkingExternalOperation");
            Directory.CreateDirectory(marking);
            File.WriteAllText(Path.Combine(marking, "PluginSettings.json"), JsonConvert.SerializeObject(new
            {
                DxBxBaseUrl = Dxbx.BaseUrl + "api/integration/marking/v1/", DxBxApiKey = MarkingService.ApiKey, CheckUpdatesTimer = 1, UseKegsDxB = true,
            }));
            Host.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObriRel.MarkingExternalOperation.dll"));
        }

        /// <summary>Sets the GTIN the DxBx service gives Cola.</summary>
        public void SetColaGtin(string gtin)
        {
            lock (Dxbx.Service) ((MarkingService)Dxbx.Service).Dishes[0].Gtin = gtin;
        }

        /// <summary>Waits until the marking data the kiosk plugin holds gives the product this GTIN.</summary>
        public bool HasGtin(string productId, string gtin, int seconds = 20) => SpinWait.SpinUntil(() =>
        {
            Plugin.Domain.SetData("ask", productId);
            Plugin.Domain.DoCallBack(ReadGtin);
            return (string)Plugin.Domain.GetData("gtin") == gtin;
        }, seconds * 1000);

        private static void ReadGtin() => AppDomain.CurrentDomain.SetData("gtin", FenvoDexPlugin.ExternalDataMarkingOperationsService.MarkedProducts?
            .FirstOrDefault(p => p.ProductId == (string)AppDomain.CurrentDomain.GetData("ask"))?.FicscalTags.Gtin.Value);

        public override void Dispose()
        {
            Cook.Domain.DoCallBack(CookAtWindows.CloseClient); // 033 leaves its socket client open on Dispose
            base.Dispose();
            Dxbx.Dispose();
        }
    }

    /// <summary>
    /// The cook at 033's windows (WPF does not run here), in 033's domain: types the marks of "marks" into the
    /// scan window until one is taken, and keeps the notifications shown in "shown".
    /// </summary>
    public sealed class CookAtWindows : IWindowsShower
    {
        public void Show(IViewModelBase viewModel)
        {
            if (viewModel is MarkingScanningWindowViewModel scan)
                foreach (var mark in ((string)AppDomain.CurrentDomain.GetData("marks")).Split('|').TakeWhile(_ => !scan.IsMarkValid))
                {
                    scan.Mark = mark;
                    scan.CheckMark(null).Wait();
                }
            else if (viewModel is INotificationViewModel note)
                ((List<string>)AppDomain.CurrentDomain.GetData("shown")).Add(note.Message);
        }

        public static void Install()
        {
            AppDomain.CurrentDomain.SetData("shown", new List<string>());
            var provider = (IServiceProvider)typeof(CookContainer).GetField("_serviceProvider", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (var name in new[] { "IMarkingProductHelper", "IOrderPaymentHandler", "WPF.Factory.IMarkingScanningViewModelFactory" })
            {
                var service = provider.GetService(typeof(CookContainer).Assembly.GetType("ObriRel.SouschefMarking." + name));
                service.GetType().GetField("_windowsShower", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(service, new CookAtWindows());
            }
        }

        public static void CloseClient() => CookContainer.GetService<SouschefMarking.WebSocket.IWebSocketClient>().Dispose();
    }
}
