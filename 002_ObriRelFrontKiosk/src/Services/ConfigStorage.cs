/*
 * Keeps the kiosk terminal configurations (SSTConfig) in a static list that is loaded from the
 * host's plugin settings and written back to them. FillStorage loads the list once and then starts
 * two timers: one periodically re-reads the settings through the shared queue, the other checks
 * each minute whether the menu should be refreshed. On reload, configs whose content changed are
 * pushed to any connected kiosk as a "ThemeChanged" message. CreateNew registers an unknown
 * device, and the queue persists the list in two layers: an id list under the plugin scope, then
 * one JSON setting per terminal. The class also reads or creates the LanguageSetting.json file
 * that supplies language data for every config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;
using Get.Common.Cache;
using Newtonsoft.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;
using Resto.Front.Api.Data.Organization;
using Get.KioskData.Menu;
using System.IO;
using ObriRel.Front.Kiosk.iiko;
using ObriRel.Front.Kiosk.Services.Server;
using Get.KioskData.DTOs;

namespace ObriRel.Front.Kiosk.Services
{
    public class ConfigStorage
    {
        /// <summary>
        /// Null until the first load succeeds, so lookups that check for null return null or 0
        /// before then. Each reload replaces it with a new list, while CreateNew adds to it in
        /// place.
        /// </summary>
        private static List<SSTConfig> sstConfigs;
        /// <summary>
        /// Shared by the periodic reloads and the saves queued by CreateNew, so both kinds of work
        /// go through one queue.
        /// </summary>
        private static readonly SerialQueue queue = new SerialQueue();
        /// <summary>
        /// Fires every SyncTimeoutMinutes and queues a full reload of the configs.
        /// </summary>
        private static Timer _syncTimer = new Timer();
        /// <summary>
        /// Ticks once a minute so TimerEvent can compare the current time with the auto-refresh
        /// times.
        /// </summary>
        private static Timer _timer = new Timer();

        public static int ConfigsCount
        {
            get
            {
                return sstConfigs?.Count ?? 0;
            }
        }

        public static HashSet<string> BadLanguages { get; } = new HashSet<string>();

        // инициализация локализации по умолчанию
        public static string DefaultLanguageId { get; private set; } = GetLanguageSettingsFromFile()?.Language?.Default;
        public static List<LanguageModel> LanguagesFromConfig { get; private set; } = GetLanguageSettingsFromFile()?.Language?.Languages ?? new List<LanguageModel>();

        /// <summary>
        /// Handlers are added with +=, so each extra call attaches another pair of handlers to the
        /// same timers.
        /// </summary>
        public static void FillStorage()
        {
            // This first load runs directly on the calling thread, so sstConfigs is filled before
            // the timers start.
            LoadPluginSettingsInternal();

            _syncTimer.Elapsed += (_, __) => { LoadPluginSettings(); };
            // The setting is in minutes, so 5 gives 5 × 60 × 1000 = 300000 ms. A zero or negative
            // value makes the Interval setter throw.
            _syncTimer.Interval = FenvoDexPlugin.GlobalSettings.Get<int>(s => s.SyncTimeoutMinutes) * 60 * 1000;
            _syncTimer.Enabled = true;

            _timer.Elapsed += (sender, args) => { TimerEvent(); };
            _timer.Interval = 1000 * 60;
            _timer.Enabled = true;
        }

        private static void TimerEvent()
        {
            // The time is formatted as 24-hour "HH:mm", so at 14:30:xx the value "14:30" is looked
            // for among the configured refresh times.
            if (FenvoDexPlugin.GeneralSettings.AutoRefreshTime.Contains(DateTime.Now.ToString("HH:mm")))
            {
                try
                {
                    MenuLoader.UpdateMenu("GeneralSettings AutoRefreshTime", false, false);
                }
                catch (Exception ex)
                {
                    PluginContext.Log.Error("Caught Exception getting categories", ex);
                    PluginContext.Operations.AddWarningMessage(Properties.Resources.MessageErrorOnRenewMenu, "FenvoDex");
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole list before swapping it in, so readers see either the old list or the
        /// complete new one. If the outer read fails, sstConfigs keeps its previous value.
        /// </summary>
        private static void LoadPluginSettingsInternal()
        {
            List<SSTConfig> configs = new List<SSTConfig>();
            try
            {
                // The plugin scope holds the id list that SavePluginSettings writes under the key
                // "SSTConfigs"; that key contains "SSTConfig", so this filter finds it.
                List<ISetting> settings = PluginContext.Integration.ObriRelSettings(FenvoDexPlugin.AssemblyId).GetSettings().Where(s => s.Key.Contains("SSTConfig")).ToList();
                foreach (var setting in settings)
                {
                    try
                    {
                        // The value is a JSON array of GUIDs, and each GUID names a per-terminal
                        // settings scope. A setting that fails to parse is logged and skipped, and
                        // the other settings still load.
                        var guidIds = JsonConvert.DeserializeObject<List<Guid>>((setting as TextBox).Value);
                        foreach (var guid in guidIds)
                        {
                            configs.AddRange(LoadSSTConfigs(guid));
                        }
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("LoadPluginSettingsInternal ", ex);
                    }
                }
                PluginContext.Log.Info($"Loaded {configs.Count} configs");
                foreach (var config in configs)
                {
                    // Page text and language come from general settings and the language file
                    // rather than from the stored JSON, so they are stamped on before the
                    // comparison with the old config.
                    config.VisualConfig.PagesText = FenvoDexPlugin.GeneralSettings.PagesText;
                    config.VisualConfig.Language = GetLanguageSettingsFromFile()?.Language;

                    // Only configs that were already in the previous list are compared. New ones
                    // are stored without sending any notification.
                    var oldConfig = ConfigStorage.sstConfigs?.FirstOrDefault(c => c.Id == config.Id);
                    if (oldConfig != null)
                    {
                        if (!config.Equals(oldConfig))
                        {
                            var revision = config.LastRevision != null ? config.LastRevision.Value.ToString("dd-MM-yyyy HH:mm.ss") : " null ";
                            PluginContext.Log.Info("Terminal - " + config.Name + " | Latest Revision - " + revision);

                            // The notification goes to the first connected client whose TerminalId
                            // matches. With no client for that terminal, the change is only
                            // logged.
                            if (WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly().Any(p => p.Value.TerminalId == config.Id))
                            {
                                var ws = WsHandler.ConnectedClientsCache.GetAllItemsAsReadonly().First(p => p.Value.TerminalId == config.Id);
                                PluginContext.Log.Info($"Sending notification \"ThemeChanged\" for Terminal - {config.Name}");
                                FenvoDexPlugin.WebSocketConnectionManager.NotifyClient(ws.Key, "ThemeChanged", config.VisualConfig);
                            }
                        }
                    }
                }

                DebugHelper.DumpToFile("terminalConfigs", configs);
                sstConfigs = configs;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while trying to load configs IDs", ex);
            }
        }

        /// <summary>
        /// Reads the settings stored in the scope (configId, configId), where SaveSSTConfig writes
        /// keys of the form "SSTConfig &lt;MAC&gt;". Each setting becomes one config, and a setting
        /// that cannot be parsed is logged and skipped.
        /// </summary>
        private static List<SSTConfig> LoadSSTConfigs(Guid configId)
        {
            List<SSTConfig> configs = new List<SSTConfig>();
            try
            {
                List<ISetting> settings = PluginContext.Integration.ObriRelSettings(configId, configId).GetSettings().Where(s => s.Key.Contains("SSTConfig")).ToList();
                foreach (var setting in settings)
                {
                    try
                    {
                        var textbox = setting as TextBox;
                        SSTConfig config = new SSTConfig();
                        try
                        {
                            config = JsonConvert.DeserializeObject<SSTConfig>(textbox.Value);
                        }
                        catch (Exception ex1)
                        {
                            try
                            {
                                // Fallback for a layout value that cannot be deserialized. The raw
                                // JSON is split on commas, the first fragment that mentions
                                // "layout" is found, and its value is replaced with "Basic" before
                                // parsing again.
                                if (ex1.Message.Contains("Path 'visualConfig.layout'"))
                                {
                                    var featuresValArr = textbox.Value.Split(',');
                                    foreach (var val in featuresValArr)
                                    {
                                        if (val.Contains("layout"))
                                        {
                                            // For the fragment "layout":"Grid"} the part after the
                                            // first colon is "Grid"}. Removing } and then the
                                            // quotes leaves Grid, so the text "layout":"Grid" is
                                            // replaced with "layout":"Basic".
                                            var targetVal = val.Split(':')[1].Replace("}", "");
                                            targetVal = targetVal.Replace("\"", "");

                                            config = JsonConvert.DeserializeObject<SSTConfig>(textbox.Value.Replace("\"layout\":\"" + targetVal + "\"", "\"layout\":\"Basic\""));
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other parse error is thrown again and ends up in the
                                    // per-setting catch, so that setting is not added.
                                    throw new Exception(ex1.Message);
                                }
                            }
                            catch (Exception ex2)
                            {
                                throw new Exception(ex2.Message);
                            }
                            
                        }
                        // If the layout fallback finds no fragment containing "layout", config is
                        // still the empty instance created above and is added as it is.
                        configs.Add(config);
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("LoadSSTConfigs", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"Got error while trying to save configs with Id {configId}", ex);
            }

            return configs;
        }

        /// <summary>
        /// Collects the takeaway table ids first, then the default table ids, and removes
        /// duplicates. Configs A (takeaway T1, default T2) and B (default T2) give [T1, T2].
        /// Returns null before the first load.
        /// </summary>
        public static List<Guid> GetTablesFromConfigs()
        {
            if (sstConfigs == null)
            {
                return null;
            }
            List<Guid> list = sstConfigs.Where(x => x.TakeawayTableId != null).Select(x => x.TakeawayTableId.Value).ToList();
            list.AddRange((from x in sstConfigs
                           where x.DefaultTableId != null
                           select x.DefaultTableId.Value).ToList());
            return list.Distinct().ToList();
        }

        private static void LoadPluginSettings()
        {
            // Runs the reload through the shared queue, so it is ordered with the saves queued by
            // CreateNew.
            queue.Enqueue(LoadPluginSettingsInternal);
        }

        public static SSTConfig GetConfigById(Guid sstId)
        {
            if (sstConfigs == null)
            {
                return null;
            }
            return sstConfigs.FirstOrDefault(c => c.Id == sstId);
        }

        /// <summary>
        /// Picks the first config, in list order, that either belongs to the host restaurant's
        /// department or has a Code containing "test" in any letter case. Any and FirstOrDefault
        /// use the same predicate, so the match found by Any is the one returned.
        /// </summary>
        public static bool TryGetDebugConfig(out SSTConfig configuration)
        {
            configuration = null;

            if (!sstConfigs.Any(cc => cc.SalePointId == PluginContext.Operations.GetHostRestaurant().DepartmentId ||
                                      !string.IsNullOrEmpty(cc.Code) && cc.Code.ToLower().Contains("test")))
            {
                return false;
            }

            configuration = sstConfigs.FirstOrDefault(cc => cc.SalePointId == PluginContext.Operations.GetHostRestaurant().DepartmentId ||
                                                            !string.IsNullOrEmpty(cc.Code) && cc.Code.ToLower().Contains("test"));
            return true;
        }

        public static bool TryGetConfigurationById(Guid? id, out SSTConfig configuration)
        {
            configuration = null;
            if (!id.HasValue)
            {
                return false;
            }
            // Any uses id.Value and FirstOrDefault compares against the nullable id. The id is
            // known to have a value here, so both select the same config.
            if (!sstConfigs.Any(cc => cc.Id == id.Value))
            {
                return false;
            }

            configuration = sstConfigs.FirstOrDefault(cc => cc.Id == id);
            return true;
        }

        public static SSTConfig GetConfigByMac(string macAddr)
        {
            if (sstConfigs == null)
            {
                return null;
            }
            // SequenceEqual compares the two strings character by character, so the match is exact
            // and case-sensitive.
            return sstConfigs.FirstOrDefault(c => c.MAC.SequenceEqual(macAddr));
        }

        /// <summary>
        /// Registers a new device under the host terminal group with a fresh id. The id is returned
        /// at once, while the save runs later on the queue.
        /// </summary>
        public static Guid CreateNew(string macAddr, string hostName)
        {
            if (sstConfigs == null)
            {
                // -32604 is the JSON-RPC error code sent to the caller when no configs have been
                // loaded yet.
                throw new AustinHarris.JsonRpc.JsonRpcException(-32604, "No settings loaded", "Could register nothing before settings are loaded");
            }
            Guid newId = Guid.NewGuid();
            ITerminalsGroup currentSalePoint = PluginContext.Operations.GetHostTerminalsGroup();
            SSTConfig newConfig = new SSTConfig
            {
                Id = newId,
                MAC = macAddr,
                Name = hostName,
                SalePointId = currentSalePoint.Id
            };
            // The config is added to the live list first, so lookups by id or MAC find it before
            // the save has finished.
            sstConfigs.Add(newConfig);
            // The copy fixes the list to be saved at this moment, so later changes to sstConfigs
            // do not alter this queued save.
            var configsToSave = sstConfigs.ToList();
            queue.Enqueue(() =>
            {
                PluginContext.Log.Info("Saving " + configsToSave.Count + " configs");
                SavePluginSettings(configsToSave);
                PluginContext.Log.Info("Saved " + configsToSave.Count + " configs");
            });
            return newId;
        }

        /// <summary>
        /// Writes both layers that LoadPluginSettingsInternal reads: the id list in the plugin
        /// scope, then each config in its own scope. If the first layer fails, none of the
        /// per-config saves run.
        /// </summary>
        private static void SavePluginSettings(IEnumerable<SSTConfig> configs)
        {
            PluginSettings settings = null;
            List<ISetting> list = null;
            try
            {
                list = PluginContext.Integration.ObriRelSettings(FenvoDexPlugin.AssemblyId).GetSettings().ToList();
                // All earlier SSTConfig entries are removed, so a single "SSTConfigs" entry holds
                // the full id list. Other plugin settings are written back unchanged.
                list.RemoveAll(s => s.Key.Contains("SSTConfig"));

                // The id list is built from the snapshot passed in, not from the live list at
                // save time.
                string value = JsonConvert.SerializeObject(configs.Select(c => c.Id).ToList());
                string key = "SSTConfigs";
                // The maximum length is set to the length of the serialized value, so the field
                // holds exactly this text.
                TextBox item = new TextBox(nameKey: key, value: value, description: key, isReadOnly: false, maximumLenght: value.Length);
                list.Add(item);
                settings = new PluginSettings(FenvoDexPlugin.AssemblyId, version: 1, settingsList: list);
                PluginContext.Integration.UpdatePluginSettings(pluginsSettings: new List<IPluginSettings> { settings });

                foreach (var config in configs)
                {
                    SaveSSTConfig(config);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while trying to save configs: ", ex);
                if (settings != null)
                {
                    PluginContext.Log.Info(JsonConvert.SerializeObject(settings));
                }
                if (list != null)
                {
                    PluginContext.Log.Info(JsonConvert.SerializeObject(list));
                }
            }
        }

        private static void SaveSSTConfig(SSTConfig config)
        {
            try
            {
                List<ISetting> list;
                try
                {
                    // If the terminal's scope cannot be read, for example for a newly created
                    // config, the save starts from an empty list instead of giving up.
                    list = PluginContext.Integration.ObriRelSettings(config.Id, config.Id).GetSettings().ToList();
                    list.RemoveAll(s => s.Key.Contains("SSTConfig"));
                }
                catch (Exception)
                {
                    list = new List<ISetting>();
                }

                string value = JsonConvert.SerializeObject(config);
                // The key contains "SSTConfig", so LoadSSTConfigs finds it on the next load. The
                // MAC only makes the key readable.
                string key = "SSTConfig " + config.MAC;
                TextBox item = new TextBox(nameKey: key, value: value, description: key, isReadOnly: false, maximumLenght: value.Length);
                list.Add(item);
                PluginSettings settings = new PluginSettings(config.Id, config.Id, version: 1, settingsList: list);
                PluginContext.Integration.UpdatePluginSettings(pluginsSettings: new List<IPluginSettings> { settings });
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got error while trying to save config " + config.MAC, ex);
            }
        }

        /// <summary>
        /// Looks beside the plugin assembly first, then in the host's config directory. If the file
        /// is in neither place, a default file is created but an empty object is returned, so
        /// Language is null until a later call reads the new file.
        /// </summary>
        private static LanguageForDeserialization GetLanguageSettingsFromFile()
        {
            var languageFileObj = new LanguageForDeserialization();
            try
            {
                var assemblyPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // Strips the file name, the last backslash-separated segment, from the assembly
                // path. C:\Plugins\Kiosk\Kiosk.dll becomes C:\Plugins\Kiosk\.
                var backEndDllPath = assemblyPath.Replace(System.Reflection.Assembly.GetExecutingAssembly().Location.Split('\\').Last(), "");
                var configDir = PluginContext.Integration.GetConfigsDirectoryPath();

                var defaultLanguageFilePath = Path.Combine(backEndDllPath, "LanguageSetting.json");
                var alternativeLanguageFilePath = Path.Combine(configDir, "LanguageSetting.json");

                if (File.Exists(defaultLanguageFilePath))
                {
                    var json = File.ReadAllText(defaultLanguageFilePath);
                    languageFileObj = JsonConvert.DeserializeObject<LanguageForDeserialization>(json);
                }
                else if (File.Exists(alternativeLanguageFilePath))
                {
                    var json = File.ReadAllText(alternativeLanguageFilePath);
                    languageFileObj = JsonConvert.DeserializeObject<LanguageForDeserialization>(json);
                }
                else
                {
                    PluginContext.Log.Warn("Can't find language config file with name: LanguageSetting.json, in folders:");
                    PluginContext.Log.Warn(backEndDllPath);
                    PluginContext.Log.Warn(configDir);

                    PluginContext.Log.Warn("Trying to create default language setting..");

                    // The config-directory path is passed as the first argument, so
                    // CreateDefaultLanguageSettingsFile tries that location first and the assembly
                    // folder second.
                    CreateDefaultLanguageSettingsFile(alternativeLanguageFilePath, defaultLanguageFilePath);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in GetLanguageSettingsFromFile", ex);
            }

            return languageFileObj;
        }

        /// <summary>
        /// Writes the default file to the first path. Only an access-denied error moves the write
        /// to the second path; any other error propagates to the caller's catch, where it is
        /// logged.
        /// </summary>
        private static void CreateDefaultLanguageSettingsFile(string defaultFilePath, string alternativeFilePath)
        {
            var defaultLanguageSettings = CreateDefaultLanguageSetting("101", "ru-RU", "RU", "111-44-55-666");
            var defaultLanguageSettingsJson = JsonConvert.SerializeObject(defaultLanguageSettings);
            
            try
            {
                WriteJsonToFile(defaultFilePath, defaultLanguageSettingsJson);
            }
            catch (UnauthorizedAccessException ex)
            {
                // если у нас нет прав на запись файла по умолчанию (например надо запускать от админа), запишем по альтернативному пути
                PluginContext.Log.Error($"Access denied for file: {defaultFilePath}, trying to write to alternative path: {alternativeFilePath}" ,ex);
                WriteJsonToFile(alternativeFilePath, defaultLanguageSettingsJson);
            }
        }

        private static void WriteJsonToFile(string filePath, string json)
        {
            // File.WriteAllText creates the file or overwrites an existing one.
            File.WriteAllText(filePath, json);
            PluginContext.Log.Info("Successfully created new default language settings file: " + filePath);
        }

        /// <summary>
        /// Builds a setting with one language whose Id is also the default, Order 0, no layout
        /// mirroring and an empty Media. The imageId argument is never used in the result.
        /// </summary>
        private static LanguageForDeserialization CreateDefaultLanguageSetting(string languageId, string locale, string displayName, string imageId)
        {
            return new LanguageForDeserialization
            {
                Language = new Language
                {
                    Default = languageId,
                    Languages = new List<LanguageModel>
                    {
                        new LanguageModel
                        {
                            Id = languageId,
                            Locale = locale,
                            DisplayName = displayName,
                            Media = new Get.KioskData.DTOs.Media.Media(),
                            Order = 0,
                            LayoutMirroring = false
                        }
                    }
                }
            };
        }
    }
}
