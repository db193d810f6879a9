/*
 * Tests whether a value equals its type's default (0, false, null); the string overload also
 * treats an empty string as default.
 */
using System;
using System.Collections.Generic;

namespace ObriRel.Front.Kiosk.Extensions
{
    public static class DefaultValueExtensions
    {
        public static bool IsDefaultValue<T>(this T value)
        {
            return EqualityComparer<T>.Default.Equals(value, default);
        }

        public static bool IsDefaultValue(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
