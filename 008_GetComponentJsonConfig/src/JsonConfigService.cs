using System.Collections;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Get.Component.JsonConfig.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Get.Component.JsonConfig;

/// <summary>
///     Provides a service for working with JSON-based configuration files. Supports configuration hot-reload,
///     manual saving, change notification, and optional migration from .config (ApplicationSettings nodes).
/// </summary>
/// <remarks>
///     The service wraps around <see cref="FileSystemWatcher" /> and JSON serialization to provide:
///     <list type="bullet">
///         <item>
///             <description>Concurrent access protection with locking.</description>
///         </item>
///         <item>
///             <description>Automatic resolving of non-existent properties in config file and settings type.</description>
///         </item>
///         <item>
///             <description>Support for migration from legacy .NET app.config ApplicationSettings sections.</description>
///         </item>
///     </list>
/// </remarks>
/// <typeparam name="TSettings">
///     The settings type. Must be a reference type with a public parameterless constructor.
/// </typeparam>
public class JsonConfigService<TSettings> : IConfigService<TSettings>
    where TSettings : class, new()
{
    private readonly IConfigLogger? _log;
    private readonly object _lock = new();

    private readonly string _filePath;
    private readonly FileSystemWatcher _watcher;

    private string? _lastConfigFileHash;
    private DateTime _lastHandledConfigChange;

    private TSettings _settings;

    /// <summary>
    ///     Initializes a new instance of the <see cref="JsonConfigService{TSettings}" /> class.
    /// </summary>
    /// <param name="filePath">The path to the JSON configuration file.</param>
    /// <param name="log">An optional logger to record service events and errors.</param>
    /// <exception cref="ArgumentException">Thrown if <paramref name="filePath" /> is null or empty.</exception>
    public JsonConfigService(string filePath, IConfigLogger? log = null)
    {
        // Whitespace-only paths are rejected as well, since the watcher needs a real directory and
        // file name.
        if (string.IsNullOrWhiteSpace(filePath))
            throw new ArgumentException("File path cannot be null or empty", nameof(filePath));

        _log = log;
        _filePath = filePath;
        // Load runs first because it creates the file with defaults when it is missing; the two
        // cleanup passes below read that file and would fail otherwise.
        _settings = Load();
        // Removal runs before addition so that each pass rewrites the file once; unlike removal, a
        // parse failure in the addition pass is not caught and escapes the constructor.
        RemoveUnusedSettingsProperties();
        AddNewSettingsProperties();

        // A bare file name has no directory part, so the watcher falls back to the current
        // directory.
        _watcher = new FileSystemWatcher(Path.GetDirectoryName(_filePath) ?? ".")
        {
            Filter = Path.GetFileName(_filePath),
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size
        };
        _watcher.Changed += OnSettingsFileChanged;
        _watcher.Created += OnSettingsFileChanged;
        _watcher.Renamed += OnSettingsFileChanged;
        _watcher.EnableRaisingEvents = true;
    }

    private void AddNewSettingsProperties()
    {
        // Adds every public property of TSettings that the file lacks, taking its value from a
        // fresh instance, then always rewrites the file indented.
        var content = SafeReadText(_filePath, 5, 200);

        var obj = JObject.Parse(content);
        var settings = new TSettings();
        foreach (var prop in typeof(TSettings).GetProperties())
            if (!obj.Properties().Any(p => p.Name.Equals(prop.Name, StringComparison.OrdinalIgnoreCase)))
            {
                var defaultValue = prop.GetValue(settings);
                // A property whose default is null is written as an empty string, not as JSON
                // null, because FromObject cannot take null.
                obj[prop.Name] = JToken.FromObject(defaultValue ?? "");

                _log?.Info($"Added missing new setting property: {prop.Name} with default value: {defaultValue}");
            }

        File.WriteAllText(_filePath, obj.ToString(Newtonsoft.Json.Formatting.Indented));
    }

    private void RemoveUnusedSettingsProperties()
    {
        try
        {
            var content = SafeReadText(_filePath, 5, 200);

            var obj = JObject.Parse(content);

            // Names are matched ignoring case, so "timeout" in the file survives for a property
            // named Timeout and is not treated as unused.
            var appSettingsActualPropertyNames =
                new HashSet<string>(typeof(TSettings).GetProperties().Select(p => p.Name),
                    StringComparer.OrdinalIgnoreCase);

            var unusedProps = obj.Properties().Where(p => !appSettingsActualPropertyNames.Contains(p.Name))
                .Select(p => p.Name).ToList();

            // Nothing is written when every key is known, which leaves the file untouched.
            if (unusedProps.Count == 0)
                return;

            foreach (var propName in unusedProps)
            {
                obj.Remove(propName);
                _log?.Info($"Removed unused setting property from config: {propName}");
            }

            File.WriteAllText(_filePath, obj.ToString(Newtonsoft.Json.Formatting.Indented));
        }
        catch (Exception e)
        {
            _log?.Error($"Failed to remove unused settings properties", e);
        }
    }

    private void OnSettingsFileChanged(object sender, FileSystemEventArgs e)
    {
        // The 500 ms delay lets the writer finish before reading; the handler runs on a pool
        // thread, so Changed is raised off the caller's thread and under the lock.
        Task.Delay(500).ContinueWith(_ =>
        {
            lock (_lock)
            {
                try
                {
                    // One save raises several watcher events; any event handled within one second
                    // of the last reload is dropped.
                    if (_lastHandledConfigChange.AddSeconds(1) >= DateTime.Now)
                        return;

                    _log?.Info(
                        $"Settings file {e.Name} changed: {e.ChangeType} with args: {Enum.GetName(typeof(WatcherChangeTypes), e.ChangeType)}`");

                    var content = SafeReadText(_filePath, 5, 200);

                    var newHash = ComputeHash(content);

                    // An event whose content matches the last reloaded content is ignored. The
                    // hash starts null, so the first event always reloads.
                    if (newHash == _lastConfigFileHash)
                    {
                        _log?.Info("Config file change detected, but content hash is the same → skipping");
                        return;
                    }

                    _lastConfigFileHash = newHash;

                    // The whole object is replaced, so references taken earlier from Get keep the
                    // old values.
                    _settings = Load();
                    Changed?.Invoke(this, _settings);

                    // track last change handled time so to not fire it two times during a single change (idk why but too many events get fired)
                    _lastHandledConfigChange = DateTime.Now;
                }
                catch (Exception exception)
                {
                    _log?.Error($"Got error while trying send notification about config file changed", exception);
                }
            }
        });
    }

    private TSettings Load()
    {
        // A missing file is created from a fresh TSettings and that same instance is returned.
        if (!File.Exists(_filePath))
        {
            _log?.Info("Settings file not found: " + _filePath);

            var defaultSettings = new TSettings();

            _log?.Info("Creating default settings file: " + JsonConvert.SerializeObject(defaultSettings));

            File.WriteAllText(
                _filePath,
                JsonConvert.SerializeObject(
                    defaultSettings,
                    new JsonSerializerSettings
                    {
                        Formatting = Newtonsoft.Json.Formatting.Indented
                    }
                )
            );

            return defaultSettings;
        }

        var content = SafeReadText(_filePath, 5, 200);
        _log?.Info("Reading settings from file " + _filePath + ":");
        _log?.Info(content);

        var settings = JsonConvert.DeserializeObject<TSettings>(content);

        // A file holding only "null" deserializes to null, which is replaced by defaults here.
        if (settings == null)
            settings = new TSettings();

        return settings;
    }


    /// <summary>
    /// Opening with FileShare.ReadWrite lets the read succeed while another process still holds the
    /// file for writing. With the 5 and 200 used here, four IOExceptions are retried 200 ms apart
    /// and the fifth escapes.
    /// </summary>
    private string SafeReadText(string path, int retries = 5, int delayMilliseconds = 200)
    {
        for (var i = 0; i < retries; i++)
            try
            {
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var sr = new StreamReader(fs, Encoding.UTF8);
                return sr.ReadToEnd();
            }
            catch (IOException) when (i < retries - 1)
            {
                Thread.Sleep(delayMilliseconds);
            }

        // Reached only when retries is zero or less, since the last attempt's IOException is not
        // caught.
        return File.ReadAllText(path);
    }

    /// <summary>
    /// MD5 only detects a content change between events; it is compared to nothing but the previous
    /// hash.
    /// </summary>
    private string ComputeHash(string input)
    {
        using var md5 = MD5.Create();
        var bytes = Encoding.UTF8.GetBytes(input);
        return Convert.ToBase64String(md5.ComputeHash(bytes));
    }

    /// <summary>
    /// Turns a legacy string value into the property type. Parse failures throw, and the caller
    /// logs them and skips that setting.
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

        // Array values in legacy files are stored as serialized XML, so they go through
        // XmlSerializer.
        if (targetType.IsArray)
        {
            var serializer = new XmlSerializer(targetType);
            using var reader = new StringReader(rawValue);
            return serializer.Deserialize(reader);
        }

        if (targetType.IsGenericType && targetType.GetGenericTypeDefinition() == typeof(List<>))
        {
            var elementType = targetType.GetGenericArguments()[0];

            // old settings exported from .NET Framework
            try
            {
                var serializer = new XmlSerializer(elementType.MakeArrayType());
                using var reader = new StringReader(rawValue);
                var arr = (Array)serializer.Deserialize(reader);
                var list = (IList)Activator.CreateInstance(targetType);
                foreach (var item in arr)
                    list.Add(item);
                return list;
            }
            catch
            {
                // When the value is not XML, it is read as a list separated by comma, semicolon or
                // space, so an item that itself contains a space splits into two.
                var items = rawValue
                    .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => ConvertValue(x.Trim(), elementType))
                    .ToList();

                var list = (IList)Activator.CreateInstance(targetType);
                foreach (var item in items)
                    list.Add(item);

                return list;
            }
        }

        // Any other type falls back to ChangeType, which throws for types without an IConvertible
        // conversion.
        return Convert.ChangeType(rawValue, targetType);
    }


    private void RemoveApplicationSettingsNode<T>(string legacyConfigPath, XmlDocument doc)
    {
        var appSettingsNode = doc.SelectSingleNode("/configuration/applicationSettings");
        if (appSettingsNode != null)
            appSettingsNode.ParentNode?.RemoveChild(appSettingsNode);

        // The document is saved back even when the node is already gone.
        doc.Save(legacyConfigPath);

        _log?.Info("Migrated settings and removed <applicationSettings> from " + legacyConfigPath + " successfully.");
        _log?.Info("Settings after migration:");
        _log?.Info(JsonConvert.SerializeObject(_settings));
    }

    private string GetLegacyConfigPath(Assembly assembly)
    {
        var exeDir = Path.GetDirectoryName(assembly.Location);
        var exeName = assembly.GetName().Name;
        // Looks for "<assembly name>.dll.config" next to the assembly, for example App.dll.config
        // for an assembly named App.
        return Path.Combine(exeDir, exeName + ".dll.config");
    }

    /// <summary>
    ///     Attempts to migrate settings from a legacy .NET app.config (ApplicationSettings section).
    ///     Migrated values are merged into the current JSON settings, then the .config file is cleaned.
    /// </summary>
    /// <typeparam name="T">
    ///     The type containing ApplicationSettings definitions,
    ///     typically a subclass of <see cref="System.Configuration.ApplicationSettingsBase" />.
    /// </typeparam>
    /// <param name="assembly">The calling assembly, used to locate the config file.</param>
    /// <remarks>
    ///     This method will:
    ///     <list type="bullet">
    ///         <item>
    ///             <description>Locate &lt;AppName&gt;.dll.config in the executable directory.</description>
    ///         </item>
    ///         <item>
    ///             <description>Read all properties from the settings type <typeparamref name="TSettings" />.</description>
    ///         </item>
    ///         <item>
    ///             <description>For each property, copy the value of the setting named by its <see cref="MapFromSettingNameAttribute" />, or by the property name.</description>
    ///         </item>
    ///         <item>
    ///             <description>Save the migrated values to JSON, then delete the ApplicationSettings node from the .config file.</description>
    ///         </item>
    ///     </list>
    /// </remarks>
    public void TryMigrateSettingsFromDotNetConfig<T>(Assembly assembly)
    {
        var legacyConfigPath = GetLegacyConfigPath(assembly);

        if (!File.Exists(legacyConfigPath))
            return;

        var doc = new XmlDocument();
        // Setting XmlResolver to null stops external entities and DTDs from being resolved while
        // loading.
        doc.XmlResolver = null;
        doc.Load(legacyConfigPath);

        if (doc.SelectSingleNode("/configuration/applicationSettings") == null)
        {
            _log?.Info("Migration skipped, " + legacyConfigPath + " doesn't contain <applicationSettings> node");
            return;
        }

        var wasSettingsMigrated = false;

        foreach (var prop in typeof(TSettings).GetProperties())
        {
            // The legacy name comes from the attribute when present; otherwise the property name
            // must match the setting name exactly, since XPath is case-sensitive.
            var sourceName = prop.GetCustomAttribute<MapFromSettingNameAttribute>()?.SourceName ?? prop.Name;

            // The name is placed inside a single-quoted XPath literal, so a name containing an
            // apostrophe makes the query invalid.
            var node = doc.SelectSingleNode(
                "/configuration/applicationSettings/*/setting[@name='" + sourceName + "']/value"
            );

            if (node == null)
            {
                _log?.Warn("Setting with name " + sourceName + " not found in " + legacyConfigPath +
                           ", value will be set to default!");
                continue;
            }

            // A plain text value is taken as text; anything else, such as serialized arrays, is
            // kept as raw XML for ConvertValue.
            var rawValue = node.FirstChild?.NodeType == XmlNodeType.Text ? node.InnerText : node.InnerXml;

            // Empty legacy values leave the current JSON value in place.
            if (string.IsNullOrWhiteSpace(rawValue))
                continue;

            try
            {
                var convertedValue = ConvertValue(rawValue, prop.PropertyType);
                prop.SetValue(_settings, convertedValue);

                wasSettingsMigrated = true;
            }
            catch (Exception e)
            {
                _log?.Warn("Unsupported type of old setting " + rawValue.GetType().Name + " for new setting " +
                           prop.PropertyType.Name + ", " + e.Message);
            }
        }

        // The legacy section is removed only after the JSON save succeeds and only when at least
        // one value was copied, so a run where nothing converts can be repeated.
        if (wasSettingsMigrated)
        {
            // Migration writes _settings without taking the lock, and it is not guarded against a
            // reload running at the same time.
            Save();

            RemoveApplicationSettingsNode<T>(legacyConfigPath, doc);
        }
    }


    /// <inheritdoc />
    public void Save()
    {
        lock (_lock)
        {
            var json = JsonConvert.SerializeObject(
                _settings,
                new JsonSerializerSettings
                {
                    Formatting = Newtonsoft.Json.Formatting.Indented,
                    NullValueHandling = NullValueHandling.Include
                }
            );

            // This save also triggers the watcher; the reload that follows finds new content and
            // raises Changed for the service's own write.
            File.WriteAllText(_filePath, json);
            _log?.Info("Successfully saved settings to file: " + _filePath);
        }
    }

    /// <inheritdoc />
    public TSettings Get()
    {
        lock (_lock)
        {
            // The live instance is returned, so changes made through it skip the lock and are not
            // saved until Save or Update is called.
            return _settings;
        }
    }

    /// <inheritdoc />
    public T Get<T>(Func<TSettings, T> selector)
    {
        lock (_lock)
        {
            return selector(_settings);
        }
    }

    /// <inheritdoc />
    public void Update(Action<TSettings> update)
    {
        lock (_lock)
        {
            // Save runs under the same lock; locks in C# are re-entrant, so nesting is allowed.
            update(_settings);
            Save();
        }
    }

    /// <inheritdoc />
    public void Update<T>(Action<TSettings, T> setter, T value)
    {
        lock (_lock)
        {
            setter(_settings, value);
            Save();
        }
    }

    /// <inheritdoc />
    public event EventHandler<TSettings>? Changed;

    /// <inheritdoc />
    public void Dispose()
    {
        // Only the watcher is stopped; a reload already delayed may still run and raise Changed
        // afterwards.
        _watcher.Dispose();
    }
}
