// Stand-in for the back-office program's entity cache (see README, stubs): entities read from a JSON data file
// (BACK_DATA, or BackData.json beside the program), plugin settings records read from and written to the
// front stand-in's plugin settings file (Resto.Front.Api.Host.PluginSettingsStore).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Common.Plugins;
using Resto.Data;
using PluginSettingsStore = Resto.Front.Api.Host.PluginSettingsStore;
using PluginSettingsRecord = Resto.Front.Api.Host.PluginSettingsRecord;
using PluginSettingRecord = Resto.Front.Api.Host.PluginSettingRecord;

namespace Resto.Framework.Data
{
    public enum EntityEventType { CREATE, UPDATE, REMOVE }

    /// <summary>An entity sent to the server by value.</summary>
    public class ByValue<T>
    {
        public ByValue(T value) { Value = value; }
        public T Value { get; }
    }

    /// <summary>What BackData.json holds.</summary>
    public class BackData
    {
        public Department Department = new Department { Id = Guid.Empty, Name = "Department" };
        public List<ProductGroup> ProductGroups = new List<ProductGroup>();
        public List<Product> Products = new List<Product>();
        public List<ProductScale> ProductScales = new List<ProductScale>();
        public List<MeasureUnit> MeasureUnits = new List<MeasureUnit>();
        public List<MarketingSource> MarketingSources = new List<MarketingSource>();
        public List<PointOfSale> PointsOfSale = new List<PointOfSale>();
        public List<Group> Groups = new List<Group>();
        public List<Table> Tables = new List<Table>();
        public List<OrderType> OrderTypes = new List<OrderType>();
    }

    public class EntityManager
    {
        private static EntityManager _instance;
        public static EntityManager INSTANCE
        {
            get => _instance ?? (_instance = Load(Environment.GetEnvironmentVariable("BACK_DATA") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackData.json")));
            set => _instance = value;
        }

        public BackData Data { get; }
        /// <summary>The plugin settings file (PluginSettingsStore.DefaultPath unless set).</summary>
        public string PluginSettingsPath { get; set; } = PluginSettingsStore.DefaultPath;
        internal readonly List<(Type type, Action<object, EntityEventType> handler)> Listeners = new List<(Type, Action<object, EntityEventType>)>();

        public EntityManager(BackData data) { Data = data; }

        public static EntityManager Load(string path)
            => new EntityManager(File.Exists(path) ? JsonConvert.DeserializeObject<BackData>(File.ReadAllText(path)) : new BackData());

        public ReadOnlyCollection<T> GetAll<T>() => All<T>().ToList().AsReadOnly();

        public ReadOnlyCollection<T> GetAllNotDeleted<T>() => All<T>().Where(e => !(e is Entity x) || !x.Deleted).ToList().AsReadOnly();

        public T Get<T>(Guid id) where T : class => All<T>().FirstOrDefault(e => e is Entity x && x.Id == id);

        /// <summary>Entities are kept in memory; plugin settings are written when sent (UpdatePluginSettings).</summary>
        public void SaveEntities() { }

        private IEnumerable<T> All<T>()
        {
            if (typeof(T) == typeof(PluginSettings)) return ReadPluginSettings().Cast<T>();
            IEnumerable<object> all = Data.Products.Cast<object>().Concat(Data.ProductGroups).Concat(Data.ProductScales)
                .Concat(Data.ProductScales.SelectMany(s => s.Sizes)).Concat(Data.MeasureUnits).Concat(Data.MarketingSources)
                .Concat(Data.PointsOfSale).Concat(Data.Groups).Concat(Data.Tables).Concat(Data.OrderTypes);
            return all.OfType<T>();
        }

        private IEnumerable<PluginSettings> ReadPluginSettings()
            => PluginSettingsStore.Load(PluginSettingsPath).Select(r => new PluginSettings(r.Id, r.Id, r.Name, PluginSettingsService.Serialize(r.Settings))
            {
                Version = r.Version,
                Created = File.GetLastWriteTime(PluginSettingsPath),
            });

        /// <summary>Writes plugin settings records; a deleted one is removed (the record has no deleted mark).</summary>
        internal void WritePluginSettings(IEnumerable<PluginSettings> records)
        {
            foreach (var s in records)
            {
                if (s.Deleted)
                {
                    PluginSettingsStore.Remove(PluginSettingsPath, s.PluginKey);
                    continue;
                }
                PluginSettingsStore.Update(PluginSettingsPath, new[]
                {
                    new PluginSettingsRecord { Id = s.PluginKey, Name = s.Name, Version = s.Version + 1, Settings = PluginSettingsService.ToRecords(s.RawValue) }
                });
            }
            foreach (var s in records)
                Raise(s, s.Deleted ? EntityEventType.REMOVE : EntityEventType.UPDATE);
        }

        public void Raise<T>(T entity, EntityEventType type)
        {
            foreach (var l in Listeners.Where(l => l.type.IsInstanceOfType(entity)).ToList())
                l.handler(entity, type);
        }
    }
}

namespace Resto.Common.Plugins
{
    public class Setting
    {
        public string Key { get; set; }
        public string LabelText { get; set; }
        public bool IsReadonly { get; set; }
    }

    public class TextBox : Setting
    {
        public string Value { get; set; }
    }

    /// <summary>Plugin settings (TextBox and other kinds) to and from a record's RawValue (JSON of the records' settings).</summary>
    public static class PluginSettingsService
    {
        public static List<Setting> Deserialize(string rawValue)
            => ToRecords(rawValue).Select(r => r.Type == "TextBox"
                ? new TextBox { Key = r.Key, LabelText = r.Description, IsReadonly = r.IsReadOnly, Value = r.Value }
                : new Setting { Key = r.Key, LabelText = r.Description, IsReadonly = r.IsReadOnly }).ToList();

        public static string Serialize(List<Setting> settings)
            => Serialize(settings.Select(s => new PluginSettingRecord
            {
                Key = s.Key,
                Type = s is TextBox ? "TextBox" : "Setting",
                Value = (s as TextBox)?.Value,
                Description = s.LabelText,
                IsReadOnly = s.IsReadonly,
            }).ToList());

        internal static string Serialize(List<PluginSettingRecord> records) => JsonConvert.SerializeObject(records ?? new List<PluginSettingRecord>());

        internal static List<PluginSettingRecord> ToRecords(string rawValue)
            => string.IsNullOrEmpty(rawValue) ? new List<PluginSettingRecord>() : JsonConvert.DeserializeObject<List<PluginSettingRecord>>(rawValue) ?? new List<PluginSettingRecord>();
    }
}
