/*
 * Process-wide store of cached responses keyed by a GUID passed as a string; entries stay until
 * RemoveOldEntries finds them over three minutes old.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace ObriRel.Front.Kiosk.Socket
{
    public static class ResponseMessageCache
    {
        private static readonly ConcurrentDictionary<Guid, ResponseCacheModel> _cache = 
            new ConcurrentDictionary<Guid, ResponseCacheModel>();

        /// <summary>
        /// Guid.Parse throws FormatException for a key that is not a GUID string, here and in
        /// AddOrUpdate alike.
        /// </summary>
        public static bool TryGet(string key, out ResponseCacheModel value) => 
            _cache.TryGetValue(Guid.Parse(key), out value);

        public static void AddOrUpdate(string key, ResponseCacheModel value) => 
            _cache.AddOrUpdate(Guid.Parse(key), value, 
                (existingKey, existingValue) => value);

        public static void RemoveOldEntries()
        {
            var now = DateTime.Now;
            // Strict comparison: an entry added at minute 0 survives a sweep at exactly minute 3
            // and is removed by the next later sweep. Keys are listed first, then removed.
            var keysToRemove = _cache
                .Where(kvp => kvp.Value.AddedAt.AddMinutes(3) < now)
                .Select(kvp => kvp.Key)
                .ToList();

            foreach (var key in keysToRemove)
            {
                _cache.TryRemove(key, out _);
            }
        }
    }
}
