// Stand-in host (see README, stubs): the plugin settings records, shared by every plugin of the front
// stand-in and by the back-office stand-in, kept in one JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Resto.Front.Api.Host
{
    [Serializable]
    public class PluginSettingRecord
    {
        public string Key;
        public string Type;
        public string Value;
        public string Description;
        public bool IsReadOnly;
        public int MaximumLength;
    }

    [Serializable]
    public class PluginSettingsRecord
    {
        public Guid Id;
        public string Name;
        public int Version;
        public List<PluginSettingRecord> Settings = new List<PluginSettingRecord>();
    }

    public static class PluginSettingsStore
    {
        private static readonly object Sync = new object();

        /// <summary>FRONT_PLUGIN_SETTINGS, or ./fronthost/pluginsettings.json.</summary>
        public static string DefaultPath => Environment.GetEnvironmentVariable("FRONT_PLUGIN_SETTINGS")
                                            ?? Path.Combine(Directory.GetCurrentDirectory(), "fronthost", "pluginsettings.json");

        public static List<PluginSettingsRecord> Load(string path)
        {
            lock (Sync)
                return File.Exists(path) ? JsonConvert.DeserializeObject<List<PluginSettingsRecord>>(File.ReadAllText(path)) ?? new List<PluginSettingsRecord>() : new List<PluginSettingsRecord>();
        }

        /// <summary>Adds or replaces the records with the same ids.</summary>
        public static void Update(string path, IEnumerable<PluginSettingsRecord> records)
        {
            lock (Sync)
            {
                var all = Load(path);
                foreach (var record in records)
                {
                    all.RemoveAll(r => r.Id == record.Id);
                    all.Add(record);
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonConvert.SerializeObject(all, Formatting.Indented));
            }
        }

        public static void Remove(string path, Guid id)
        {
            lock (Sync)
            {
                var all = Load(path);
                if (all.RemoveAll(r => r.Id == id) > 0) File.WriteAllText(path, JsonConvert.SerializeObject(all, Formatting.Indented));
            }
        }
    }
}
