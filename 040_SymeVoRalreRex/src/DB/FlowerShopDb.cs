/*
 * Stores bouquet records as indented JSON strings keyed by their Guid, in a collection named
 * BouquetsColl inside a database file in the plugin's data storage directory. The database and
 * collection sit in static fields that only the instance constructor sets, so a FlowerShopDb must
 * be constructed before the static methods are used. GetAll, AddOrUpdate and TryGet use the
 * collection without a null check. RemoveAll, Remove and Contains do nothing, or report false,
 * while it is unset. Reads turn the stored strings back into BouquetInfo objects.
 */
using System;
using Get.Common.Cache;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Resto.Front.Api;
using SymeVo.RalreRex.DTOs;
using System.Linq;

namespace SymeVo.RalreRex.DB
{
    internal class FlowerShopDb : IDisposable
    {
        public static string PathToDb = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "FlowerShop.db");
        private static DataBase _db;
        private static LiteDatabaseCollection<Guid, string> _bouquetsColl;
        /// <summary>
        /// Used only when writing; GetAll and TryGet deserialize with default settings.
        /// </summary>
        private static JsonSerializerSettings _serializeSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented
        };
        /// <summary>
        /// Each construction replaces the shared static database and collection, so the static
        /// methods use whichever instance was created last.
        /// </summary>
        public FlowerShopDb()
        {
            _db = new DataBase(PathToDb);
            _bouquetsColl = _db.CreateNewCollection<Guid, string>("BouquetsColl");
        }
        public void Dispose()
        {
            _db?.Dispose();
        }

        internal static void RemoveAll()
        {
            _bouquetsColl?.RemoveAll();
        }
        internal static void Remove(Guid id)
        {
            _bouquetsColl?.Remove(id);
        }
        internal static bool Contains(Guid id)
        {
            var allKeys = _bouquetsColl?.GetAllKeys() ?? new List<Guid>();

            return allKeys.Contains(id);
        }

        internal static List<BouquetInfo> GetAll()
        {
            var result = new List<BouquetInfo>();
            var all = _bouquetsColl.GetAll() ?? new Dictionary<Guid, string>();
            if (all.Count == 0)
                return result;

            // Null or empty stored strings are skipped; a value that deserializes to null is
            // logged and left out instead of failing the whole read.
            var filter = all.Values
                .Where(i => !string.IsNullOrEmpty(i));

            foreach (var item in filter)
            {
                var converted = JsonConvert.DeserializeObject<BouquetInfo>(item);
                if (converted == null)
                    PluginContext.Log.Error($"Error convert from string to object. Converting value: {item}");
                
                else result.Add(converted);
            }
            return result;
        }
        internal static void AddOrUpdate(BouquetInfo bouquetInfo)
        {
            var converted = JsonConvert.SerializeObject(bouquetInfo, _serializeSettings);
            // Any existing entry for the id is removed before the write, and the Contains check
            // afterwards decides whether success or an error is logged.
            if (_bouquetsColl.GetAll()?.ContainsKey(bouquetInfo.Id) ?? false)
                _bouquetsColl.Remove(bouquetInfo.Id);

            _bouquetsColl.AddOrUpdate(bouquetInfo.Id, converted);

            if (_bouquetsColl.Contains(bouquetInfo.Id))
                PluginContext.Log.Info($"Bouquet added to db. Added data:\n{converted}");
            else PluginContext.Log.Error($"Erorr AddOrUpdate bouquet to db. Data for add: {converted}");

        }
        internal static bool TryGet(Guid id, out BouquetInfo bouquetInfo)
        {
            bouquetInfo = null;
            var all = _bouquetsColl.GetAll() ?? new Dictionary<Guid, string>();
            if (all.Count == 0)
                return false;

            if (!all.TryGetValue(id, out string value))
                return false;

            bouquetInfo = JsonConvert.DeserializeObject<BouquetInfo>(value);
            return bouquetInfo != null;
        }
        
    }
}
