/*
 * Parses a string into enum T, ignoring case. Null or empty input is parsed as "Unknown", and any
 * text that fails to parse yields the zero value new T() rather than an error.
 */
using System;

namespace ObriRel.Front.IIkoCard5.Helpers
{
    class EnumsHelper
    {
        public static T GetEnumValue<T>(string value) where T : struct, Enum
        {
            if (string.IsNullOrEmpty(value))
                value = "Unknown";

            if (!Enum.TryParse(value.ToLower(), true, out T result))
            {
                return new T();
            }

            return result;
        }
    }
}
