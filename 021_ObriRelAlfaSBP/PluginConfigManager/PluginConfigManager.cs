// Stand-in for the maker's configuration library Get.Component.PluginConfigManager (not served, not
// in the repository), written from what 021 calls of it: named parameters with defaults kept in a
// JSON file (name -> value), read back by name, and an editor window (Windows Forms) that saves the
// changed values and reports them through ConfigurationChanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Get.Component.PluginConfigManager.Events;
using Get.Component.PluginConfigManager.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Get.Component.PluginConfigManager
{
    public enum LogLevel { Info, Error }

    public class ConfigOption
    {
        public object Id { get; set; }
        public string Name { get; set; }
        public override string ToString() => Name;
    }

    public interface IBaseParameter
    {
        string Name { get; }
        List<ConfigOption> SelectionOptions { get; set; }
        bool IsSecret { get; }
        Type ValueType { get; }
        object BoxedValue { get; set; }
    }

    public class ConfigParameter<T> : IBaseParameter
    {
        public ConfigParameter(string name, T defaultValue, bool isSecret = false)
        {
            Name = name;
            Value = defaultValue;
            IsSecret = isSecret;
        }

        public string Name { get; }
        public T Value { get; set; }
        public bool IsSecret { get; }
        public List<ConfigOption> SelectionOptions { get; set; }
        public Type ValueType => typeof(T);
        public object BoxedValue { get => Value; set => Value = (T)value; }

        /// <summary>The yes/no choice of a boolean option: ids True and False.</summary>
        public static List<ConfigOption> CreateDefaultBooleanOptions(string yes, string no)
            => new List<ConfigOption> { new ConfigOption { Id = true, Name = yes }, new ConfigOption { Id = false, Name = no } };
    }

    public class ModifiedParameter
    {
        public string Name { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public override string ToString() => $"{Name}: {OldValue} -> {NewValue}";
    }

    public class ConfigManager
    {
        private readonly string _path;
        private readonly List<IBaseParameter> _parameters;

        public string PluginName { get; }
        public event EventHandler<(LogLevel, string, Exception)> LogMessage;
        public event EventHandler<ConfigurationSavedEventArgs> ConfigurationChanged;

        /// <summary>Reads the file (values of the known names); a missing file is written with the defaults.</summary>
        public ConfigManager(string path, string pluginName, List<IBaseParameter> parameters)
        {
            _path = path;
            PluginName = pluginName;
            _parameters = parameters;
            if (!File.Exists(path)) { Save(); return; }
            try
            {
                var json = JObject.Parse(File.ReadAllText(path));
                foreach (var p in parameters)
                    if (json.TryGetValue(p.Name, out var value)) p.BoxedValue = Convert(value, p);
            }
            catch (Exception e)
            {
                LogMessage?.Invoke(this, (LogLevel.Error, $"Config file {path} unreadable", new ConfigFileException(path, e)));
            }
        }

        private static object Convert(JToken value, IBaseParameter p)
        {
            if (p.ValueType != typeof(ConfigOption)) return value.ToObject(p.ValueType);
            var id = value is JObject o ? o["Id"] : value;
            return new ConfigOption { Id = id.ToObject<object>(), Name = value is JObject named ? (string)named["Name"] : (string)id };
        }

        public ConfigParameter<T> GetParameter<T>(string name) => _parameters.FirstOrDefault(p => p.Name == name) as ConfigParameter<T>;

        public List<T> GetAllParameters<T>() where T : IBaseParameter => _parameters.OfType<T>().ToList();

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonConvert.SerializeObject(_parameters.ToDictionary(p => p.Name, p => p.BoxedValue), Formatting.Indented));
        }

        /// <summary>Takes the values typed in the editor (name -> text), saves the file and reports what changed
        /// (nothing is taken when one of them is refused, see Parse).</summary>
        public List<ModifiedParameter> Apply(IDictionary<string, string> values)
        {
            var modified = new List<ModifiedParameter>();
            var changes = new List<Action>();
            foreach (var p in _parameters.Where(p => values.ContainsKey(p.Name)))
            {
                var text = values[p.Name];
                var value = p.SelectionOptions != null
                    ? p.SelectionOptions.First(o => o.Name == text)
                    : p.ValueType == typeof(string) ? text : Parse(p, text);
                if (Equals(Text(p, p.BoxedValue), text)) continue;
                modified.Add(new ModifiedParameter { Name = p.Name, OldValue = p.IsSecret ? "***" : p.BoxedValue, NewValue = p.IsSecret ? "***" : value });
                changes.Add(() => p.BoxedValue = value);
            }
            changes.ForEach(change => change());
            if (modified.Count == 0) return modified;
            Save();
            LogMessage?.Invoke(this, (LogLevel.Info, $"{modified.Count} parameter(s) saved to {_path}", null));
            ConfigurationChanged?.Invoke(this, new ConfigurationSavedEventArgs { ModifiedParameters = modified });
            return modified;
        }

        /// <summary>The typed text as the parameter's type; other text ("three" for a number) is refused, naming the parameter.</summary>
        private static object Parse(IBaseParameter p, string text)
        {
            try { return System.Convert.ChangeType(text, p.ValueType); }
            catch (Exception e) when (e is FormatException || e is OverflowException) { throw new FormatException($"{p.Name}: \"{text}\" is not a valid {p.ValueType.Name}", e); }
        }

        internal static string Text(IBaseParameter p, object value)
            => value is ConfigOption o ? (p.SelectionOptions?.FirstOrDefault(s => Equals(s.Id?.ToString(), o.Id?.ToString()))?.Name ?? o.Name) : value?.ToString() ?? "";

        /// <summary>Shows the parameters in a window on a thread of its own (the caller's thread keeps no
        /// Windows Forms context, which would stall its later awaits); OK applies the typed values (see Apply).</summary>
        public void OpenEditorView(List<IBaseParameter> parameters, int widthView, int heightView)
        {
            var window = new System.Threading.Thread(() => { using (var form = new EditorView(this, parameters, widthView, heightView)) form.ShowDialog(); });
            window.SetApartmentState(System.Threading.ApartmentState.STA);
            window.Start();
            window.Join();
        }
    }
}

namespace Get.Component.PluginConfigManager.Events
{
    public class ConfigurationSavedEventArgs : EventArgs
    {
        public List<ModifiedParameter> ModifiedParameters { get; set; }
    }
}

namespace Get.Component.PluginConfigManager.Exceptions
{
    public class ConfigFileException : Exception
    {
        public ConfigFileException(string path, Exception inner) : base($"Config file {path} can't be read: {inner.Message}", inner) { }
    }
}
