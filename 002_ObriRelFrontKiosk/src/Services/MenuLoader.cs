using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Get.KioskData.DTOs;
using Get.KioskData.Menu;
using Newtonsoft.Json;
using Resto.Front.Api;

namespace ObriRel.Front.Kiosk.Services
{
    /// <summary>
    /// The kiosk menu: downloads the menus named in the settings (main, additional, gifts) from the menu
    /// hub, keeps each as lanviLorMenu_&lt;name&gt;.json in the data directory (the backup service copies
    /// those), and builds the SSTMenu the kiosks get from the main menu and the kiosk hierarchy kept in the
    /// settings storage. A backup menu chosen at the till (menuSchema.json / menuSchemaAdditional.json)
    /// replaces the download until it is disabled; a failed download falls back to the last saved copy.
    /// </summary>
    public static class MenuLoader
    {
        private const string MainBackupSchema = "menuSchema.json";
        private const string AdditionalBackupSchema = "menuSchemaAdditional.json";
        private static readonly object Sync = new object();

        public static ExternalMenuSettings LanviLorMenu { get; private set; }
        public static ExternalMenuSettings LanviLorAdditionalMenu { get; private set; }
        public static ExternalMenuSettings LanviLorGiftsMenu { get; private set; }
        public static SSTMenu CachedMenu { get; private set; } = new SSTMenu(null);

        /// <summary>Products sold by weight (true) or by piece (false) found by getDish.</summary>
        public static List<(Guid, bool)> WeightAndPieceDishes { get; } = new List<(Guid, bool)>();

        /// <summary>Per weighed product: the upper weight of each size and the size.</summary>
        public static Dictionary<Guid, List<(decimal, Guid)>> WeightProductSizes { get; } = new Dictionary<Guid, List<(decimal, Guid)>>();

        /// <summary>The sizes of each size scale of the host's active products (scale id -> size ids), taken at each menu update.</summary>
        public static Dictionary<Guid, List<Guid>> ScalesSizes { get; private set; } = new Dictionary<Guid, List<Guid>>();

        public static Guid? PromoDishId { get; set; }

        public static void FillMenu() => UpdateMenu("Plugin start", false);

        /// <summary>
        /// Rebuilds the menu; with <paramref name="rebuildOnly"/> the menus already downloaded are reused
        /// (a product changed on the till), otherwise they are downloaded again.
        /// </summary>
        public static void UpdateMenu(string reason, bool rebuildOnly = true, bool throwOnError = false)
        {
            lock (Sync)
            {
                PluginContext.Log.Info($"Updating kiosk menu: {reason}");
                try
                {
                    if (!rebuildOnly || LanviLorMenu == null)
                    {
                        LanviLorMenu = LoadMenu(FenvoDexPlugin.GlobalSettings.Get<string>(s => s.LanviLorMenuName), MainBackupSchema) ?? new ExternalMenuSettings();
                        LanviLorAdditionalMenu = LoadMenu(FenvoDexPlugin.GlobalSettings.Get<string>(s => s.LanviLorAdditionalMenuName), AdditionalBackupSchema);
                        LanviLorGiftsMenu = LoadMenu(FenvoDexPlugin.GlobalSettings.Get<string>(s => s.LanviLorGiftsMenuName), null);
                    }

                    PromoDishId = null;
                    ScalesSizes = PluginContext.Operations.GetActiveProducts().Where(p => p.Scale != null)
                        .GroupBy(p => p.Scale.Id).ToDictionary(g => g.Key, g => PluginContext.Operations.GetProductScaleSizes(g.First().Scale).Select(s => s.Id).ToList());
                    CachedMenu = new SSTMenu(LoadHierarchy(LanviLorMenu), LanviLorMenu);
                    PluginContext.Log.Info($"Kiosk menu ready: {CachedMenu.Products?.Count ?? 0} products, {CachedMenu.Groups?.Count ?? 0} groups");
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error($"Kiosk menu update failed ({reason})", e);
                    if (throwOnError) throw;
                }
            }
        }

        /// <summary>
        /// A group is shown unless an active schedule of today lists it and the time is outside every
        /// such schedule and outside yesterday's schedules that run past midnight.
        /// </summary>
        public static bool IsGroupEnabledBySchedules(string externalId, List<Schedule> schedules)
        {
            var listing = schedules?.Where(s => s.IsActive && !s.AllMenu && s.GroupsIds != null && s.GroupsIds.Contains(externalId)
                                                && (s.IsActiveAllDay || s.DayOfWeek == DateTime.Now.DayOfWeek)).ToList();
            if (listing == null || listing.Count == 0)
                return true;

            var now = DateTime.Now.TimeOfDay;
            var yesterday = DateTime.Now.AddDays(-1).DayOfWeek;
            return listing.Any(s => TimeSpan.TryParse(s.StartTime, out var start) && TimeSpan.TryParse(s.EndTime, out var end)
                                    && (start <= end ? now >= start && now <= end : now >= start || now <= end))
                   || schedules.Any(s => s.IsActive && !s.AllMenu && s.GroupsIds != null && s.GroupsIds.Contains(externalId) && s.DayOfWeek == yesterday
                                         && TimeSpan.TryParse(s.StartTime, out var start) && TimeSpan.TryParse(s.EndTime, out var end) && start > end && now <= end);
        }

        public static void DisposeStaticResources()
        {
            lock (Sync)
            {
                WeightAndPieceDishes.Clear();
                WeightProductSizes.Clear();
            }
        }

        private static string DataPath(string file) => Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), file);

        private static ExternalMenuSettings LoadMenu(string menuName, string backupSchema)
        {
            if (backupSchema != null && File.Exists(DataPath(backupSchema)))
            {
                PluginContext.Log.Warn($"Backup menu {backupSchema} is in use");
                return JsonConvert.DeserializeObject<ExternalMenuSettings>(File.ReadAllText(DataPath(backupSchema)));
            }

            if (string.IsNullOrWhiteSpace(menuName))
                return null;

            var savedFile = DataPath($"lanviLorMenu_{menuName}.json");
            try
            {
                var url = FenvoDexPlugin.GlobalSettings.Get<string>(s => s.LanviLorMenuUrl).TrimEnd('/')
                          + $"?organizationId={FenvoDexPlugin.GlobalSettings.Get<Guid>(s => s.LanviLorOrganizationId)}&name={Uri.EscapeDataString(menuName)}";
                using (var client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    client.Headers["X-Api-Key"] = FenvoDexPlugin.GlobalSettings.Get<string>(s => s.LanviLorApiKey);
                    var json = client.DownloadString(url);
                    var menu = JsonConvert.DeserializeObject<ExternalMenuSettings>(json);
                    File.WriteAllText(savedFile, json);
                    PluginContext.Log.Info($"Menu '{menuName}' downloaded: {menu?.Products?.Count ?? 0} products");
                    return menu;
                }
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"Menu '{menuName}' download failed, using the saved copy if any", e);
                return File.Exists(savedFile) ? JsonConvert.DeserializeObject<ExternalMenuSettings>(File.ReadAllText(savedFile)) : null;
            }
        }

        /// <summary>
        /// The kiosk hierarchy the back office keeps in the settings storage (SKMenu), its groups named as in the
        /// hub menu; null when none.
        /// </summary>
        private static SSTHierarchy LoadHierarchy(ExternalMenuSettings hubMenu)
        {
            var menu = GeneralSettingsLoader.LoadStorageData<SettingsMenu>("SKMenu");
            if (menu?.KioskHierarchy == null || menu.KioskHierarchy.Count == 0)
                return null;

            var hierarchy = new SSTHierarchy { Items = new List<HierarchyMenuItem>(), LastRevision = menu.LastRevision };
            var order = 0;
            foreach (var group in menu.KioskHierarchy)
            {
                hierarchy.Items.Add(new HierarchyMenuItem { Id = group.GroupId, PID = group.ParrentGroupId, IsProduct = false, Order = order++,
                    Name = hubMenu?.Groups?.FirstOrDefault(g => g.Id == group.GroupId)?.Name });
                foreach (var product in group.Products ?? new List<Guid>())
                    hierarchy.Items.Add(new HierarchyMenuItem { Id = product, PID = group.GroupId, IsProduct = true, Order = order++ });
            }
            return hierarchy;
        }
    }
}
