/*
 * Converts strings to enum values in two ways. GetEnumFromString throws
 * ArgumentOutOfRangeException unless the string matches a member name, while GetEnumValue never
 * throws for unparsable text and falls back to the enum's default.
 */
using System;

namespace ObriRel.Front.Kiosk.Helpers
{
    public static class EnumHelper
    {
        public static TEnum GetEnumFromString<TEnum>(string enumString) where TEnum : struct
        {
            // IsDefined compares names case-sensitively, so "red" fails for a member Red even
            // though the Parse below ignores case.
            if (!Enum.IsDefined(typeof(TEnum), enumString))
            {
                throw new ArgumentOutOfRangeException(
                    enumString,
                    enumString,
                    $"{enumString} value is not present in the enum {typeof(TEnum).Name}");
            }

            return (TEnum)Enum.Parse(typeof(TEnum), enumString, true);
        }

        public static T GetEnumValue<T>(string value) where T : struct, Enum
        {
            if (string.IsNullOrEmpty(value))
            {
                var defaultValue = default(T);
                value = defaultValue.ToString();
            }

            if (!Enum.TryParse<T>(value.ToLower(), ignoreCase: true, out var result))
            {
                return default(T);
            }

            return result;
        }
    }
}
