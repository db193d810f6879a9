using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reflection;

namespace ObriRel.Front.IIkoCard5.Exctensions
{
    /// <summary>
    /// Расширения для <see cref="Enum"/>
    /// </summary>
    /// <remarks> Кэширует все значения из энум класса в словарь с ключом в виде конкатенации имени полного класса и значения</remarks>
    public static class EnumExtensions
    {
        /// <summary>
        /// The key is the full type name plus the value name, such as "Ns.Color.Red", so two enums
        /// sharing a member name get separate entries.
        /// </summary>
        private static readonly ConcurrentDictionary<string, string> DisplayNameCache = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Возвращает имя даже когда имя соответствует значению 
        /// </summary>
        public static string DisplayName(this Enum value)
        {
            // A value with no named field, such as a combined flags value or an undefined number,
            // makes GetField return null and the lookup below throw.
            var key = string.Format("{0}.{1}", value.GetType().FullName, value);

            return DisplayNameCache.GetOrAdd(key, x =>
            {
                var descriptionAttributes = (DescriptionAttribute[])value.GetType().
                    GetTypeInfo().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);

                // Falls back to the member name when no Description attribute is present.
                return descriptionAttributes.Length == 0 ? value.ToString() : descriptionAttributes[0].Description;
            });
        }
    }
}
