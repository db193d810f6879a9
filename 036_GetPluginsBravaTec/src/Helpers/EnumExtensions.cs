/*
 * Returns the text of an enum value's Description attribute, found on the field named by the
 * value's ToString, and falls back to that member name when the attribute is absent.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Get.Plugins.BravaTec.Helpers
{
    public static class EnumExtensions
    {
        public static string GetEnumDescription(this Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());
            var attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            if (attributes != null && attributes.Any())
            {
                return attributes.First().Description;
            }

            return value.ToString();

        }
    }
}
