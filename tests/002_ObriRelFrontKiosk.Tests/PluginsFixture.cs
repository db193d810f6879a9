using System;
using System.IO;
using RemoteServices;

namespace ObriRel.Front.Kiosk.Tests
{
    /// <summary>
    /// The kiosk plugin in one host with the PremiumBonus loyalty plugin (044), the NewPay SBP plugin (043) and the
    /// storage-cells plugin (017), each in its own domain as FrontHost starts them; the loyalty and bank replacements
    /// run in-process on free ports; the kiosk's settings name PremiumBonus as its loyalty provider.
    /// </summary>
    public sealed class PluginsFixture : KioskFixture
    {
        public const string Sbp = "NEWPAY_SBP", Cells = "FenvoDex.OrdersStorageCells";
        public readonly RemoteServiceHost BonusServer = new RemoteServiceHost(new PremiumBonusService());
        public readonly TlsRemoteServiceHost BankServer = new TlsRemoteServiceHost(new NewPaySbpService());
        public PremiumBonusService Bonuses => (PremiumBonusService)BonusServer.Service;
        public NewPaySbpService Bank => (NewPaySbpService)BankServer.Service;
        private static string Bin => AppDomain.CurrentDomain.BaseDirectory;

        protected override void StartOtherPlugins()
        {
            Host.Load(Path.Combine(Bin, "ObriRel.PremiumBonus.dll"), Config("ObriRel.PremiumBonus", "http://127.0.0.1:9044/", BonusServer.BaseUrl));
            Host.Load(Path.Combine(Bin, "ObriRel.NewPaySBP.dll"), Config("ObriRel.NewPaySBP", "https://127.0.0.1:7607/", BankServer.BaseUrl));
            var cells = Path.Combine(Dir, "config", Cells);
            Directory.CreateDirectory(cells);
            File.WriteAllText(Path.Combine(cells, Cells + ".config.json"),
                "{\"CabinetNumber\":3,\"CellsStartIndex\":1,\"CellsEndIndex\":9,\"OrderCookingTime\":5,\"OrderPickingTime\":5,\"KioskOrdersOriginName\":\"Kiosk\",\"ExternalDataKey\":\"cells\"}");
            Host.Load(Path.Combine(Bin, Cells + ".dll"));
            ChangeKioskSettings(settings => settings["LoyaltyProvider"] = "PremiumBonus");
        }

        /// <summary>The plugin's shipped App.config pointing at the in-process replacement.</summary>
        private string Config(string assembly, string shippedUrl, string url)
        {
            var file = Path.Combine(Dir, assembly + ".config");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(Bin, assembly + ".dll.config")).Replace(shippedUrl, url));
            return file;
        }

        public override void Dispose()
        {
            base.Dispose();
            BonusServer.Dispose();
            BankServer.Dispose();
        }
    }
}
