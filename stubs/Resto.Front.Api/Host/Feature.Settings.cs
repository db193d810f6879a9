// Stand-in host (see README, stubs): plugin settings records read and written by plugins through
// IIntegrationService, kept in the settings file the back-office stand-in shares (PluginSettingsStore);
// and a plugin's own custom data, kept in its data directory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Settings;

namespace Resto.Front.Api.Host
{
    public partial class HostState
    {
        /// <summary>The plugin settings file; PluginSettingsStore.DefaultPath unless set.</summary>
        public string PluginSettingsPath { get; set; } = PluginSettingsStore.DefaultPath;

        public PluginSettingsRecord TryGetPluginSettings(Guid id) => PluginSettingsStore.Load(PluginSettingsPath).FirstOrDefault(r => r.Id == id);

        /// <summary>Writes the records; each written record's version goes up by one.</summary>
        public void UpdatePluginSettings(List<PluginSettingsRecord> records)
        {
            var all = PluginSettingsStore.Load(PluginSettingsPath);
            foreach (var record in records)
                record.Version = Math.Max(record.Version, all.FirstOrDefault(r => r.Id == record.Id)?.Version ?? 0) + 1;
            PluginSettingsStore.Update(PluginSettingsPath, records);
        }
    }

    public partial class PluginDomain
    {
        IPluginSettings IIntegrationService.ObriRelSettings(Guid pluginId, Guid? terminalId)
        {
            var record = State.TryGetPluginSettings(pluginId);
            if (record == null) return null;
            var settings = record.Settings.Select(s => s.Type == "TextBox"
                ? new TextBox(s.Key, s.Value, s.Description, s.IsReadOnly, s.MaximumLength)
                : (ISetting)new Setting(s.Key, s.Description, s.IsReadOnly));
            return new PluginSettings(record.Id, terminalId, record.Version, settings);
        }

        void IIntegrationService.UpdatePluginSettings(IEnumerable<IPluginSettings> pluginsSettings)
            => State.UpdatePluginSettings(pluginsSettings.Select(p => new PluginSettingsRecord
            {
                Id = p.PluginId,
                Name = PluginName,
                Version = p.Version,
                Settings = p.GetSettings().Select(s => new PluginSettingRecord
                {
                    Key = s.Key,
                    Type = s is TextBox ? "TextBox" : "Setting",
                    Value = (s as TextBox)?.Value,
                    Description = (s as Setting)?.Description,
                    IsReadOnly = (s as Setting)?.IsReadOnly ?? false,
                    MaximumLength = (s as TextBox)?.MaximumLength ?? 0,
                }).ToList(),
            }).ToList());

        // custom data: the plugin's own key-value records, kept across runs in its data directory
        private string CustomDataPath => Path.Combine(_dataDirectory, "customdata.json");

        internal Dictionary<string, string> LoadCustomData()
            => File.Exists(CustomDataPath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(CustomDataPath)) : new Dictionary<string, string>();

        internal void SaveCustomData(Dictionary<string, string> data) => File.WriteAllText(CustomDataPath, JsonConvert.SerializeObject(data, Formatting.Indented));
    }

    internal partial class OperationService
    {
        string IOperationService.TryGetCustomData(string key)
        {
            lock (_domain) return _domain.LoadCustomData().TryGetValue(key, out var value) ? value : null;
        }

        void IOperationService.AddOrUpdateCustomData(string key, string data)
        {
            lock (_domain)
            {
                var all = _domain.LoadCustomData();
                all[key] = data;
                _domain.SaveCustomData(all);
            }
        }

        bool IOperationService.TryRemoveCustomData(string key)
        {
            lock (_domain)
            {
                var all = _domain.LoadCustomData();
                if (!all.Remove(key)) return false;
                _domain.SaveCustomData(all);
                return true;
            }
        }
    }
}
