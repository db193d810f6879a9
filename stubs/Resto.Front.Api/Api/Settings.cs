// Stand-in for the front program's plugin API (see README): plugin settings records as plugins read and
// write them (called members only).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.Data.Settings
{
    public interface ISetting { string Key { get; } }

    public interface IPluginSettings
    {
        Guid PluginId { get; }
        Guid? TerminalId { get; }
        int Version { get; }
        IReadOnlyList<ISetting> GetSettings();
    }

    [Serializable]
    public class Setting : ISetting
    {
        public Setting(string nameKey, string description = null, bool isReadOnly = false) { Key = nameKey; Description = description; IsReadOnly = isReadOnly; }
        public string Key { get; }
        public string Description { get; }
        public bool IsReadOnly { get; }
    }

    [Serializable]
    public class TextBox : Setting
    {
        public TextBox(string nameKey, string value, string description = null, bool isReadOnly = false, int maximumLenght = int.MaxValue)
            : base(nameKey, description, isReadOnly) { Value = value; MaximumLength = maximumLenght; }
        public string Value { get; }
        public int MaximumLength { get; }
    }

    [Serializable]
    public class PluginSettings : IPluginSettings
    {
        private readonly List<ISetting> _settings;
        public PluginSettings(Guid pluginId, Guid? terminalId = null, int version = 0, IEnumerable<ISetting> settingsList = null)
        {
            PluginId = pluginId;
            TerminalId = terminalId;
            Version = version;
            _settings = settingsList?.ToList() ?? new List<ISetting>();
        }
        public Guid PluginId { get; }
        public Guid? TerminalId { get; }
        public int Version { get; }
        public IReadOnlyList<ISetting> GetSettings() => _settings;
    }
}
