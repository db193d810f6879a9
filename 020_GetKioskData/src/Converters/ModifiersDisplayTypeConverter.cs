/*
 * Converts the modifiers display type between JSON and its enum, for plain and nullable targets
 * alike. Reading accepts a number or a case-insensitive name, and writing always produces the
 * number.
 */
using System;
using Get.KioskData.Enums;
using Newtonsoft.Json;

namespace Get.KioskData.Converters
{
    /// <summary>
    /// Reads modifiersDisplayType as a number or a name; null, an empty or unknown name gives the default.
    /// </summary>
    public class ModifiersDisplayTypeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ModifiersDisplayType) || objectType == typeof(ModifiersDisplayType?);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The number is cast without checking that it is defined, so 99 becomes
            // (ModifiersDisplayType)99.
            if (reader.TokenType == JsonToken.Integer)
                return (ModifiersDisplayType)Convert.ToInt32(reader.Value);

            // Enum.TryParse also accepts a numeric string such as "2", and ignores case.
            if (reader.TokenType == JsonToken.String && Enum.TryParse((string)reader.Value, true, out ModifiersDisplayType value))
                return value;

            // A nullable target gets null for a null token, a float or an unknown name; a plain
            // target gets the enum's zero value.
            return objectType == typeof(ModifiersDisplayType?) ? (object)null : default(ModifiersDisplayType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is written as a number, so a name that was read in comes out as its
            // number.
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue((int)(ModifiersDisplayType)value);
        }
    }
}
