/*
 * Turns an enum value into display text. It uses the value's DescriptionAttribute text when its
 * field has one, and otherwise the value's name.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;

namespace SymeVo.Sydafen.Models.Extensions
{
	public static class EnumExtensions
	{
		private static readonly ConcurrentDictionary<string, string> DisplayNameCache = new ConcurrentDictionary<string, string>();

		public static string DisplayName(this Enum value)
		{
			// The key joins the type's full name and the value name, so equal names in different
			// enums don't collide, as in "MyNs.Color.Red".
			var key = $"{value.GetType().FullName}.{value}";
			// The lookup runs once per key; later calls read the cached text from the thread-safe
			// dictionary.
			return DisplayNameCache.GetOrAdd(key, x =>
			{
				DescriptionAttribute[] customAttributes = (DescriptionAttribute[])value.GetType().GetTypeInfo().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (customAttributes.Length == 0)
				{
					return value.ToString();
				}

				return customAttributes[0].Description;
			});
		}
	}
}
