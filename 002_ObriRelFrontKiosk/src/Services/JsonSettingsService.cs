/*
 * Keeps the plugin's AppSettings in a JSON file and keeps that file, the in-memory object and
 * outside edits in step. The constructor runs a fixed sequence: load the file (creating it with
 * defaults if missing), drop JSON keys that no AppSettings property has, add keys for properties
 * the file lacks, then move values from the old XML config. The watcher is attached only after
 * those startup writes, so they never raise Changed. After that, external edits to the file are
 * reloaded on a thread-pool callback that raises Changed. Get, Update, Save and that reload all
 * share _lock, and a reload replaces _settings with a new instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using ObriRel.Front.Kiosk.Attributes;
using ObriRel.Front.Kiosk.Interfaces;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using System.Security.Cryptography;
using System.Text;
using Resto.Front.Api.UI;
using Formatting = Newtonsoft.Json.Formatting;

namespace ObriRel.Front.Kiosk.Services
{
    public class JsonSettingsService : IJsonSettingsService, IDisposable
    {
        private readonly ILog _log;
        private readonly string _filePath;
        private readonly FileSystemWatcher _watcher;

        /// <summary>
        /// Вубиратор будет триггерится 2 раза: после записи в файл, файл меняет мета даные, еще раз.
        /// Исполльзуется чтобы избежать повторной отправки нотификации.
        /// </summary>
        private string _lastConfigFileHash; 
        /// <summary>
        /// Replaced by a newly deserialized object on every handled file change, so a reference
        /// taken from Get earlier goes stale after a reload.
        /// </summary>
        private AppSettings _settings;
        
        public event EventHandler<AppSettings> Changed;
        private readonly object _lock = new object();
        /// <summary>
        /// Starts at DateTime.MinValue, so the first file event always passes the one-second check.
        /// </summary>
        private DateTime _lastHandledConfigChange;

        public JsonSettingsService(ILog log, string filePath)
        {
            _log = log;
            _filePath = filePath;
            // Load runs before the key clean-up below, so _settings holds the file as it was;
            // properties missing from the JSON keep whatever value the AppSettings constructor
            // gives them.
            _settings = Load();
            RemoveUnusedSettingsProperties();
            AddNewSettingsProperties();
            EnsureConfigMigration();

            // NotifyFilter includes FileName so that a replace done as write-temp-then-rename is
            // seen through Created or Renamed, not only through LastWrite.
            _watcher = new FileSystemWatcher(Path.GetDirectoryName(_filePath) ?? ".")
            {
                Filter = Path.GetFileName(_filePath),
                NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.Size
            };

            _watcher.Changed += OnSettingsFileChanged;
            _watcher.Created += OnSettingsFileChanged;
            _watcher.Renamed += OnSettingsFileChanged;
            _watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Compares top-level JSON keys with AppSettings property names and adds each missing one
        /// with the value from a fresh AppSettings. A parse or write failure here is not caught and
        /// propagates out of the constructor, unlike in RemoveUnusedSettingsProperties.
        /// </summary>
        private void AddNewSettingsProperties()
        {
            JObject existingJson = JObject.Parse(SafeReadText(_filePath));
            AppSettings defaults = new AppSettings();
        
            foreach (var property in typeof(AppSettings).GetProperties())
            {
                if (!existingJson.ContainsKey(property.Name))
                {
                    var defaultValue = property.GetValue(defaults);
                    // JToken.FromObject cannot take null, so a property whose default is null is
                    // written as an empty string. For example, a string property defaulting to
                    // null appears in the file as "".
                    existingJson[property.Name] = JToken.FromObject(defaultValue ?? "");
                    
                    _log.Info($"Added missing new setting property: {property.Name} with default value: {defaultValue}");
                }
            }
        
            // The file is rewritten even when no key was added.
            File.WriteAllText(_filePath, existingJson.ToString(Formatting.Indented));
        }
        
        
        /// <summary>
        /// Deletes top-level keys that match no AppSettings property name, ignoring case. Any
        /// failure is logged and the constructor goes on with the file unchanged.
        /// </summary>
        private void RemoveUnusedSettingsProperties()
        {
            try
            {
                JObject existingJson = JObject.Parse(SafeReadText(_filePath));

                var appSettingsProperties = typeof(AppSettings)
                    .GetProperties()
                    .Select(p => p.Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                var unusedKeys = existingJson.Properties()
                    .Where(p => !appSettingsProperties.Contains(p.Name))
                    .Select(p => p.Name)
                    .ToList();

                // Returns early so the file is not rewritten when nothing needs removing.
                if (unusedKeys.Count == 0)
                    return;

                foreach (string key in unusedKeys)
                {
                    existingJson.Remove(key);
                    _log.Info("Removed unused setting property from config: " + key);
                }

                File.WriteAllText(_filePath, existingJson.ToString(Formatting.Indented));
            }
            catch (Exception ex)
            {
                _log.Error("Failed to remove unused settings properties", ex);
            }
        }

        /// <summary>
        /// Returns at once; the real work runs after the delay on a thread-pool continuation that
        /// captures e.
        /// </summary>
        private void OnSettingsFileChanged(object sender, FileSystemEventArgs e)
        {
            // Something wrong with file watcher, it triggers event 2 times every change
            // Have found that adding delay to awaiting until data will be written to config file helps
            Task.Delay(500).ContinueWith(_ =>
            {
                lock (_lock)
                {
                    try
                    {
                        // It will receive config file changed notification two times
                        // I think because we reading and writing config file right before notification
                        // So ignore notification if it done withing one second
                        if (_lastHandledConfigChange.AddSeconds(1) >= DateTime.Now)
                        {
                            return;
                        }
                        
                        _log.Info($"Settings file {e.Name} changed: {e.ChangeType} with args: {Enum.GetName(typeof(WatcherChangeTypes), e.ChangeType)}`");
                        
                        // The whole current content is hashed and compared with the content
                        // handled last time. An event that left the text unchanged, such as a
                        // metadata-only touch, then causes no reload.
                        string newFileConfigHash = SafeReadText(_filePath);
                        string newFileHash = ComputeHash(newFileConfigHash);

                        if (newFileHash == _lastConfigFileHash)
                        {
                            _log.Info("Config file change detected, but content hash is the same → skipping");
                            return;
                        }

                        // The hash is stored before Load. If the new content fails to parse, that
                        // same broken content is skipped on later events until the text changes
                        // again.
                        _lastConfigFileHash = newFileHash;

                        _settings = Load();
                        // Changed is raised while _lock is held. A subscriber that calls Get or
                        // Update on the same thread re-enters the lock; a subscriber on another
                        // thread blocks until this callback ends.
                        Changed?.Invoke(this, _settings);

                        _lastHandledConfigChange = DateTime.Now;
                    }
                    catch (Exception exception)
                    {
                        _log.Error("Got error while trying send notification about config file changed", exception);
                    }
                }
            });
        }

        /// <summary>
        /// Returns the shared instance itself. Changes made to it outside Update are neither locked
        /// nor written to disk.
        /// </summary>
        public AppSettings Get()
        {
            lock (_lock)
            {
                return _settings;
            }
        }

        public T Get<T>(Func<AppSettings, T> selector)
        {
            lock (_lock)
            {
                return selector(_settings);
            }
        }

        /// <summary>
        /// The mutation and the write happen under one lock, so a reload cannot replace _settings
        /// between them. The write itself fires the watcher, and after the delay the file is read
        /// back into a new _settings instance.
        /// </summary>
        public void Update(Action<AppSettings> update)
        {
            lock (_lock)
            {
                update(_settings);
                Save();
            }
        }

        public void Update<T>(Action<AppSettings, T> setter, T value)
        {
            lock (_lock)
            {
                setter(_settings, value);
                Save();
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                // Null-valued properties are left out of the file; on the next start
                // AddNewSettingsProperties puts them back using the AppSettings defaults.
                string json = JsonConvert.SerializeObject(_settings, new JsonSerializerSettings
                {
                    Formatting = Formatting.Indented,
                    NullValueHandling = NullValueHandling.Ignore
                });
                File.WriteAllText(_filePath, json);
                _log.Info($"Successfully saved settings to file: {_filePath}");
            }
        }

        private AppSettings Load()
        {
            // A missing file is created with default values, and those defaults are returned
            // without reading anything back.
            if (!File.Exists(_filePath))
            {
                _log.Info($"Settings file not found: {_filePath}");
                var defaultSettings = new AppSettings();
                _log.Info($"Creating default settings file: {JsonConvert.SerializeObject(defaultSettings)}");
                File.WriteAllText(_filePath, JsonConvert.SerializeObject(defaultSettings, 
                    new JsonSerializerSettings { Formatting = Formatting.Indented }));
                
                return defaultSettings;
            }

            string fileContent = SafeReadText(_filePath);
            _log.Info($"Reading settings from file {_filePath}:");
            _log.Info(fileContent);

            // A file holding the JSON literal null deserializes to null, which is replaced by
            // defaults here.
            return JsonConvert.DeserializeObject<AppSettings>(fileContent) ?? new AppSettings();
        }

        /// <summary>
        /// FileShare.ReadWrite lets the read succeed while another process still has the file open
        /// for writing. With the default of 5 retries, attempts 0 to 3 swallow an IOException and
        /// sleep 200 ms, and the exception from attempt 4 propagates because the filter is false.
        /// The trailing File.ReadAllText is reached only when retries is 0 or less.
        /// </summary>
        private string SafeReadText(string path, int retries = 5, int delayMilliseconds = 200)
        {
            for (var i = 0; i < retries; i++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (IOException) when (i < retries - 1)
                {
                    System.Threading.Thread.Sleep(delayMilliseconds);
                }
            }

            return File.ReadAllText(path);
        }
        
        /// <summary>
        /// MD5 is used only to test whether two file contents are equal. The Base64 text is
        /// compared as a string and is never stored outside this object.
        /// </summary>
        private string ComputeHash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var bytes = Encoding.UTF8.GetBytes(input);
                return Convert.ToBase64String(md5.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// Copies values from the old ObriRel.Front.Kiosk.dll.config next to the assembly into
        /// _settings. Each AppSettings property is looked up by its MapFrom SourceName, or by its
        /// own name when the attribute is absent, under the applicationSettings section.
        /// </summary>
        private void EnsureConfigMigration()
        {
            string executingDirFullName =
                Directory.GetParent(Assembly.GetExecutingAssembly().Location).FullName;
            
            string configPath = Path.Combine(executingDirFullName, "ObriRel.Front.Kiosk.dll.config");
            
            if (!File.Exists(configPath))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(configPath);
            XmlNode appSettingsNode = doc.SelectSingleNode("/configuration/applicationSettings/ObriRel.Front.Kiosk.Properties.Settings");

            if (appSettingsNode == null)
            {
                _log.Info($"Current ObriRel.Front.Kiosk.dll.config doesn't contain <applicationSettings> node, migration already done");
                return;
            }

            bool migratedAtLeastOneSetting = false; 
            
            foreach (var property in typeof(AppSettings).GetProperties())
            {
                var attribute = property.GetCustomAttribute<MapFromAttribute>();
                string settingName = attribute?.SourceName ?? property.Name;

                // The setting name is placed inside single quotes in the XPath expression.
                XmlNode valueNode = appSettingsNode.SelectSingleNode($"setting[@name='{settingName}']");
                if (valueNode != null)
                {
                    var idNode = valueNode.SelectSingleNode("value");

                    if (idNode != null)
                    {
                        string rawValue = idNode.InnerText;

                        // Blank values are skipped, so the property keeps its current value and
                        // does not count as migrated.
                        if (!string.IsNullOrWhiteSpace(rawValue))
                        {
                            try
                            {
                                object convertedValue = ConvertValue(rawValue, property.PropertyType);
                                property.SetValue(_settings, convertedValue);
                                migratedAtLeastOneSetting = true;
                            }
                            catch (Exception exception)
                            {
                                _log.Warn("Unsupported type of old setting " + rawValue.GetType().Name 
                                    + " for new setting " + property.GetType().Name + ", " + exception.Message);
                            }
                        }
                    }
                }
            }

            // The XML section is removed only after the JSON is saved. Once it is gone, a later
            // start returns at the null check above. If no value converted, the XML is left
            // untouched and the whole check repeats on every start.
            if (migratedAtLeastOneSetting)
            {
                Save();
                
                // remove applicationSettings node and save since all migration is done 
                XmlNode applicationSettingsNode = doc.SelectSingleNode("/configuration/applicationSettings");
                applicationSettingsNode?.ParentNode?.RemoveChild(applicationSettingsNode);
                
                doc.Save(configPath);
                
                _log.Info($"Migrated settings and removed <applicationSettings> from {configPath} successfully.");
                _log.Info("Settings after migration:");
                _log.Info(JsonConvert.SerializeObject(_settings));
            }
        }
        
        /// <summary>
        /// Converts an XML string into the property type through the explicit cases in order, with
        /// Convert.ChangeType for anything else; a failed parse throws to the caller's catch.
        /// Enum.Parse accepts a member name or a number.
        /// </summary>
        private object ConvertValue(string rawValue, Type targetType)
        {
            if (targetType == typeof(string))
                return rawValue;

            if (targetType == typeof(int))
                return int.Parse(rawValue);

            if (targetType == typeof(bool))
                return bool.Parse(rawValue);

            if (targetType == typeof(Guid))
                return Guid.Parse(rawValue);

            if (targetType.IsEnum)
                return Enum.Parse(targetType, rawValue);

            if (targetType == typeof(TimeSpan))
                return TimeSpan.Parse(rawValue);

            // For List<T>, the text is split on commas, semicolons and spaces with empty parts
            // dropped, and each part goes back through ConvertValue. For example, "1, 2;3" for
            // List<int> gives ["1","2","3"] and then [1,2,3].
            if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type? elementType = targetType.GetGenericArguments()[0];
                var parts = rawValue.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => ConvertValue(x.Trim(), elementType))
                    .ToList();

                var list = (System.Collections.IList) Activator.CreateInstance(targetType)!;
                
                foreach (object? item in parts)
                    list.Add(item);
                
                return list;
            }

            return Convert.ChangeType(rawValue, targetType);
        }
        
        /// <summary>
        /// Only the watcher is released. A delayed reload already scheduled can still run after
        /// this.
        /// </summary>
        public void Dispose()
        {
            _watcher.Dispose();
        }
    }
}
