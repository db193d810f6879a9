/*
 * Keeps one settings object of type T in memory, backed by a JSON file, and reloads it when the
 * file changes on disk. The constructor loads the file, creating it if needed, and then rewrites
 * it so its top-level keys follow T's public properties: extra keys are dropped first, then
 * missing ones are filled from a fresh T. A FileSystemWatcher schedules a delayed reload for each
 * change, and Changed is raised only when the file's MD5 hash differs from the last one handled.
 * Reads, updates, saves and reloads all take the same lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;

namespace FenvoDex.OrdersStorageCells.Config;

/// <summary>
/// T needs a parameterless constructor because defaults for a missing file or missing keys come
/// from new T().
/// </summary>
public class PluginConfig<T> where T : class, new()
{
    private readonly ILog _log;
    private readonly string _filePath;
    private readonly FileSystemWatcher _watcher;

    /// <summary>
    /// A reload replaces this reference, while Update mutates it in place. Objects returned earlier
    /// by Get see updates but not reloads.
    /// </summary>
    private T _settings;
    /// <summary>
    /// Starts as null, so the first watcher event that passes the time check always reloads. Save
    /// does not set it, so a file written by Save is reloaded and reported through Changed like an
    /// outside edit.
    /// </summary>
    private string? _lastConfigFileHash;
    /// <summary>
    /// Starts at DateTime.MinValue, so the first event is never skipped as a repeat.
    /// </summary>
    private DateTime _lastHandledConfigChange;
        
        
    public event EventHandler<T> Changed;
    private readonly object _lock = new();

    public PluginConfig(ILog log, string filePath)
    {
        _log = log;
        _filePath = filePath;
        // Load runs first so a missing file exists before both rewrite steps parse it.
        _settings = Load();
            
        RemoveUnusedSettingsProperties();
        AddNewSettingsProperties();

        _watcher = new FileSystemWatcher(Path.GetDirectoryName(_filePath) ?? ".")
        {
            Filter = Path.GetFileName(_filePath),
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size
                                                  | NotifyFilters.LastWrite
        };
        // Deletion is not watched, so removing the file leaves the current settings in place.
        _watcher.Changed += OnSettingsFileChanged;
        _watcher.Created += OnSettingsFileChanged;
        _watcher.Renamed += OnSettingsFileChanged;
        _watcher.EnableRaisingEvents = true;
    }
        
    /// <summary>Возвращает настройки.</summary>
    public T Get()
    {
        // Returns the live instance, not a copy.
        lock (_lock)
            return _settings;
    }

    /// <summary>
    /// The selector runs under the lock, so values read together come from one consistent state.
    /// </summary>
    public V Get<V>(Func<T, V> selector)
    {
        lock (_lock)
            return selector(_settings);
        
    }

    /// <summary>
    /// Обновляет настройки и сохраняет их в файл.
    /// </summary>
    public void Update(Action<T> update)
    {
        lock (_lock)
        {
            // If the action throws, Save is skipped but any partial changes stay in memory.
            update(_settings);
            Save();
        }
    }

    public void Update<V>(Action<T, V> setter, V value)
    {
        lock (_lock)
        {
            setter(_settings, value);
            Save();
        }
    }

    /// <summary>
    /// Update calls this while already holding the lock, which works because Monitor locks are
    /// reentrant. Null properties are left out of the file.
    /// </summary>
    public void Save()
    {
        lock (_lock)
        {
            var json = JsonConvert.SerializeObject(_settings, new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore
            });
            File.WriteAllText(_filePath, json);
            _log.Info($"Successfully saved settings to file: \"{_filePath}\"");
        }
    }
        
    /// <summary>
    /// Strategy:
    ///  - Read the settings file
    ///  - Compare properties between current json file and defined properties in DTO class
    ///  - If there are defined any new property -> add them to JSON file using DTO class default values.
    /// </summary>
    private void AddNewSettingsProperties()
    {
        // Read the entire file and find if we missing any new settings property in settings file
        var existingFile = JObject.Parse(SafeReadText(_filePath));
        
        var defaultDto = new T();
        var properties = typeof(T).GetProperties();

        foreach (var property in properties)
        {
            if (!existingFile.ContainsKey(property.Name))
            {
                var value = property.GetValue(defaultDto);
                // A null default is written as an empty string token.
                existingFile[property.Name] = JToken.FromObject(value ?? "");
                _log.Info($"Added missing new setting property: {property.Name} with default value: {value}");
            }
        }


        // Writes the file even when nothing was added. No exception is caught here, so a parse
        // error escapes the constructor.
        File.WriteAllText(_filePath, existingFile.ToString(Formatting.Indented));
    }

    private void RemoveUnusedSettingsProperties()
    {
        try
        {
            var existingFile = JObject.Parse(SafeReadText(_filePath));

            // имена свойств класса настроек
            var appSettingsActualPropertyNames = typeof(T).GetProperties()
                .Select(p => p.Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // свойства, которые есть в json, но не в классе настроек
            var propertiesToRemove = existingFile.Properties()
                .Where(p => !appSettingsActualPropertyNames.Contains(p.Name))
                .Select(p => p.Name)
                .ToList();

            // Leaves the file untouched when every key matches a property.
            if (propertiesToRemove.Count == 0)
                return;

            foreach (var propName in propertiesToRemove)
            {
                existingFile.Remove(propName);
                _log.Info($"Removed unused setting property from config: {propName}");
            }

            File.WriteAllText(_filePath, existingFile.ToString(Formatting.Indented));
        }
        catch (Exception ex)
        {
            // Failures are only logged, and construction continues.
            _log.Error("Failed to remove unused settings properties", ex);
        }
    }

        
    private void OnSettingsFileChanged(object sender, FileSystemEventArgs e)
    {
        // Each event schedules its own continuation after 500 ms, which lets the writer finish.
        Task.Delay(500).ContinueWith(_ =>
        {
            lock (_lock)
            {
                try
                {
                    // 1. проверяем, не сработал ли подряд этот же эвент
                    if (_lastHandledConfigChange.AddSeconds(1) >= DateTime.Now)
                        return;

                    _log.Info($"Settings file {e.Name} changed: {e.ChangeType} with args: {Enum.GetName(typeof(WatcherChangeTypes), e.ChangeType)}`");

                    // 2. Считаем хэш конфига
                    var text = SafeReadText(_filePath);
                    var currentHash = ComputeHash(text);
                    // Identical content, such as a save with no edits, does not reach subscribers.
                    if (currentHash == _lastConfigFileHash)
                    {
                        _log.Info("Config file change detected, but content hash is the same → skipping");
                        return;
                    }

                    // The hash is stored before Load. If Load throws, the same content is not
                    // retried until the file changes again.
                    _lastConfigFileHash = currentHash;
                    _settings = Load();
                    _lastHandledConfigChange = DateTime.Now;
                    // Handlers run on a thread-pool thread while the lock is held.
                    Changed?.Invoke(this, _settings);
                }
                catch (Exception ex)
                {
                    _log.Error("Got error while trying send notification about config file changed", ex);
                }
            }
        });
    }
        
    /// <summary>
    /// A missing file gets defaults written with nulls included. A JSON null literal deserializes
    /// to null and is replaced by a new T.
    /// </summary>
    private T Load()
    {
        if (!File.Exists(_filePath))
        {
            _log.Info($"Settings file not found: \"{_filePath}\"");
            var defaultSettings = new T();
            _log.Info("Creating default settings file: " + JsonConvert.SerializeObject(defaultSettings));
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(defaultSettings, new  JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
            }));
            return defaultSettings;
        }

        var json = SafeReadText(_filePath);
        _log.Info("Reading settings from file: \"" + _filePath + "\"");
        _log.Info("Current settings:\n" + json);
        var result = JsonConvert.DeserializeObject<T>(json);
        if (result == null)
        {
            result = new T();
        }

        return result;
    }

    /// <summary>
    /// FileShare.ReadWrite allows reading while another process holds the file open for writing.
    /// With the default arguments, the first four IOExceptions each wait 200 ms. The fifth
    /// IOException fails the filter and propagates, so the final ReadAllText runs only when retries
    /// is zero or less.
    /// </summary>
    private string SafeReadText(string path, int retries = 5, int delayMilliseconds = 200)
    {
        for (int i = 0; i < retries; i++)
        {
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(fs, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (IOException) when (i < retries - 1)
            {
                Thread.Sleep(delayMilliseconds);
            }
        }

        return File.ReadAllText(path);
    }
        
    private string ComputeHash(string input)
    {
        // The hash serves only for change detection. Its 16 bytes become a 24-character Base64
        // string.
        using var md5 = MD5.Create();
        var bytes = Encoding.UTF8.GetBytes(input);
        var hash = md5.ComputeHash(bytes);
        return Convert.ToBase64String(hash);
    }

    /// <summary>
    /// Turns a raw string into the target type, falling back to Convert.ChangeType for other types.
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

        // Поддержка List<T> (если в конфиге “1,2,3”)
        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(List<>))
        {
            var elementType = targetType.GetGenericArguments()[0];
            // Example: "1, 2;3" for List<int> splits into "1", "2" and "3" with empty pieces
            // dropped, and each piece is converted recursively.
            var items = rawValue.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => ConvertValue(x.Trim(), elementType))
                .ToList();
            var list = (IList)Activator.CreateInstance(targetType);
            foreach (var item in items)
                list.Add(item);
            return list;
        }

        return Convert.ChangeType(rawValue, targetType);
    }

    public void Dispose()
    {
        // Continuations that are already scheduled can still run after the watcher is disposed.
        _watcher?.Dispose();
    }
}
