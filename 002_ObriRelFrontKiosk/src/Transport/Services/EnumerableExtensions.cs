/*
 * Adds DistinctBy, which keeps one element per key chosen by keySelector.
 */
namespace ObriRel.Front.Kiosk.Transport.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> enumerable, Func<T, TKey> keySelector)
        {
            // Keeps each key's first element in first-seen order, so keys a, b, a yield the first
            // a, then b.
            return enumerable.GroupBy(keySelector).Select(grp => grp.First());
        }
    }
}
