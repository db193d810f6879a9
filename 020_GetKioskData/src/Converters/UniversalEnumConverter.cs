/*
 * Converts any enum type T, and its nullable form, between JSON and the enum by name. Writing uses
 * ToString, and reading parses the token's text, failing loudly on unknown values.
 */
using System;
using Newtonsoft.Json;

namespace Get.KioskData.Converters
{
    /// <summary>
    /// Writes an enum as its name; reads a name (any case) or a number.
    /// </summary>
    public class UniversalEnumConverter<T> : JsonConverter where T : struct, Enum
    {
        public override bool CanConvert(Type objectType) => (Nullable.GetUnderlyingType(objectType) ?? objectType) == typeof(T);

        /// <summary>
        /// ToString gives the name, a comma-joined list for combined flags, or the number for an
        /// undefined value.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => writer.WriteValue(value?.ToString());

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var text = reader.Value?.ToString();
            // A numeric token is read as its text, such as "3", which TryParse accepts even when 3
            // is not a defined value; any other unparsable text throws.
            if (Enum.TryParse(text, true, out T value)) return value;
            throw new JsonSerializationException($"'{text}' is not a value of {typeof(T).Name}");
        }
    }
}
