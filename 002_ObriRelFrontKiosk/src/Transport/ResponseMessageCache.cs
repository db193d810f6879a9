/*
 * Keeps a process-wide, thread-safe store of response models keyed by GUIDs parsed from strings. A
 * key string that isn't a GUID makes Guid.Parse throw, so TryGet and AddOrUpdate throw instead of
 * returning false. Entries stay until RemoveOldEntries drops those older than three minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using ObriRel.Front.Kiosk.Transport.Models;

namespace ObriRel.Front.Kiosk.Transport
{
    public static class ResponseMessageCache
    {
        private static readonly ConcurrentDictionary<Guid, ResponseCacheModel> _cache = new ConcurrentDictionary<Guid, ResponseCacheModel>();

        public static bool TryGet(string key, out ResponseCacheModel value)
        {
            return _cache.TryGetValue(Guid.Parse(key), out value);
        }

        public static void AddOrUpdate(string key, ResponseCacheModel value)
        {
            // The update factory ignores the existing entry, so the newest write wins and its
            // AddedAt restarts the three-minute age.
            _cache.AddOrUpdate(Guid.Parse(key), value, (existingKey, existingValue) =>
            {
                return value;
            });
        }

        public static void RemoveOldEntries()
        {
            var now = DateTime.Now;
            // The comparison is strict: with AddedAt 10:00:00, an entry survives a sweep at
            // 10:03:00 and is removed at 10:03:01.
            var oldKeys = _cache.Where(kvp => kvp.Value.AddedAt.AddMinutes(3) < now)
                                .Select(kvp => kvp.Key)
                                .ToList();

            foreach (var key in oldKeys)
            {
                _cache.TryRemove(key, out var _);
            }
        }
    }
}
