/*
 * Returns an enum value's Description attribute text, or its plain name when the field has no such
 * attribute. Each result is cached in a static thread-safe dictionary keyed by the type's full
 * name and the value name, for example Namespace.Color.Red. Reflection therefore runs only on the
 * first lookup of each distinct value, and later lookups come from the cache.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SymeVo.Taldero.Models.Extensions
{
    public static class EnumExtensions
    {
        private static readonly ConcurrentDictionary<string, string> DisplayNameCache = new ConcurrentDictionary<string, string>();

        public static string DisplayName(this Enum value)
        {
            var cacheKey = $"{value.GetType().FullName}.{value}";
            return DisplayNameCache.GetOrAdd(cacheKey, x =>
            {
                var attributes = (DescriptionAttribute[])value
                    .GetType()
                    .GetTypeInfo()
                    .GetField(value.ToString())
                    .GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (!attributes.Any())
                {
                    return value.ToString();
                }

                return attributes[0].Description;
            });
        }
    }
}
