/*
 * Parses a string into an enum value case-insensitively, falling back to default.
 */
using System;

namespace SymeVo.RalreRex.Helpers
{
    internal class EnumsHelper
    {
        public static T GetEnumValue<T>(string value) where T : struct, Enum
        {
            // Null or empty input is parsed as "UNKNOWN"; any unmatched text returns default(T).
            if (string.IsNullOrEmpty(value))
            {
                value = "UNKNOWN";
            }

            if (!Enum.TryParse(value.ToLower(), true, out T model))
            {
                return default;
            }

            return model;
        }
    }
}
