/*
 * Gives enum values a display name: a member's Description attribute text, or its plain name when
 * it has none. Each result is cached in a thread-safe dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;

namespace SymeVo.Sydafen.Extensions
{
    public static class EnumExtensions
    {
        static readonly ConcurrentDictionary<string, string> DisplayNameCache = new ConcurrentDictionary<string, string>();

        public static string DisplayName(this Enum value)
        {
            // The key includes the enum's full type name, so same-named members of different enums
            // get separate cache entries.
            var name = $"{value.GetType().FullName}.{value}";
            return DisplayNameCache.GetOrAdd(name, x => value.GetType()
                .GetTypeInfo()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes &&
                attributes.Length > 0
                    ? attributes[0].Description
                    : value.ToString());
        }
    }
}
