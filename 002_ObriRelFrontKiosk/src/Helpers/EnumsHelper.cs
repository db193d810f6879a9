/*
 * Same parsing as EnumHelper.GetEnumValue: null, empty or unparsable text yields default(T), and
 * numeric strings parse even when no member has that value.
 */
using System;

namespace ObriRel.Front.Kiosk.Helpers
{
    class EnumsHelper
    {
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
