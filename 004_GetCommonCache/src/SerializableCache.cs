/*
 * A JSON-file-backed set of key/value pairs. The constructor loads the file, and a missing,
 * unreadable or empty file gives an empty set, with read errors logged. Each mutating call
 * rewrites the whole file. Pairs are unique only as whole pairs, so Add can store one key with
 * several values. TryGetById returns whichever of those is enumerated first, and Delete removes
 * all of them.
 */
using Newtonsoft.Json;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Get.Common.Cache
{
    public class SerializableCache<TKey, TValue> : IDisposable
    {
        private readonly HashSet<KeyValuePair<TKey, TValue>> _values;
        private readonly string settingsFilePath;

        public SerializableCache(string settingsFileName)
        {
            settingsFilePath = settingsFileName;

            if (File.Exists(settingsFileName))
            {
                try
                {
                    var json = File.ReadAllText(settingsFileName);
                    var parsedList = JsonConvert.DeserializeObject<HashSet<KeyValuePair<TKey, TValue>>>(json);
                    if (parsedList != null)
                    {
                        _values = parsedList;
                    }
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error(e.Message);
                }
            }

            // Covers both a missing file and a failed or null parse.
            _values ??= new HashSet<KeyValuePair<TKey, TValue>>();
        }
        
        public IQueryable<KeyValuePair<TKey, TValue>> Items => _values.AsQueryable();

        /// <summary>
        /// Distinct is needed because the same key can appear in several pairs.
        /// </summary>
        public List<TKey> Keys => _values.Select(x => x.Key).Distinct().ToList();

        public void Clear()
        {
            _values.Clear();
            SaveChanges();
        }

        // Nothing stays open: every change is already written to the file.
        public void Dispose() { }

        private void SaveChanges()
        {
            // The file holds a JSON array, which deserializes back into the HashSet in the
            // constructor.
            File.WriteAllText(settingsFilePath, JsonConvert.SerializeObject(_values.ToList()));
        }
        
        
        
        public bool TryGetById(TKey key, out TValue result)
        {
            var searchRes = _values.Where(x => x.Key.Equals(key));
            var any = searchRes.Any();
            result = any ? searchRes.First().Value : default;
            return any;
        }
        
        /// <summary>
        /// Returns false and skips the write when the exact pair is already present. The same key
        /// with a different value is added as a second pair.
        /// </summary>
        public bool Add(TKey key, TValue value)
        {
            var added = _values.Add(new KeyValuePair<TKey, TValue>(key, value));
            if(added)
                SaveChanges();
            return added;
        }

        /// <summary>
        /// If the stored value already equals newValue, nothing is written. Otherwise one existing
        /// pair for the key is removed before the new one is added. Errors are logged, not thrown.
        /// </summary>
        public void AddOrUpdate(TKey key, TValue newValue)
        {
            try
            {
                var addedValue = new KeyValuePair<TKey, TValue>(key, newValue);
                if (TryGetById(key, out var oldValue))
                {
                    if (oldValue.Equals(newValue))
                        return;
                    _values.Remove(new KeyValuePair<TKey, TValue>(key, oldValue));
                }
                _values.Add(addedValue);
                SaveChanges();
            }
            catch (Exception e)
            {
                PluginContext.Log.Error("AddOrUpdate", e);
            }
        }

        
        
        public bool Contains(TKey key)
        {
            return Items.Any(x => x.Key.Equals(key));
        }

        /// <summary>
        /// Removes every pair with this key and rewrites the file, even when nothing matched.
        /// </summary>
        public void Delete(TKey key)
        {
            _values.RemoveWhere(x => x.Key.Equals(key));
            SaveChanges();
        }
    }
}
