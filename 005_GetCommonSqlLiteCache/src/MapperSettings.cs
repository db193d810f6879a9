/*
 * Holds string and null handling choices for stored values and turns them into Newtonsoft.Json
 * serializer settings. ToJsonSettings copies the two normalizing flags into a new MapperSettings
 * handed to a nested string converter, which runs Normalize on each string written and read. Flags
 * changed on this instance later don't reach settings already built.
 */
namespace Get.Common.SqlLiteCache;
/// <summary>Configurable serialization rules</summary>
public sealed class MapperSettings
{
    /// <summary>Include null-valued properties in the serialized JSON (default) </summary>
    public bool SerializeNullValues { get; set; } = true;

    /// <summary> Convert "" → null when normalizing</summary>
    public bool ParseEmptyStringToNull { get; set; }

    /// <summary>Trim surrounding white-space when normalizing</summary>
    public bool TrimWhiteSpace { get; set; }

    #region internals
    /// <summary>
    /// Builds new settings on each call; SerializeNullValues picks Include or Ignore for null
    /// members, and a reference loop is skipped rather than raising an error.
    /// </summary>
    internal global::Newtonsoft.Json.JsonSerializerSettings ToJsonSettings() => new()
    {
        NullValueHandling = SerializeNullValues
                            ? global::Newtonsoft.Json.NullValueHandling.Include
                            : global::Newtonsoft.Json.NullValueHandling.Ignore,
        Formatting = global::Newtonsoft.Json.Formatting.None,
        ContractResolver = new global::Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            // DefaultNamingStrategy keeps property names as declared, so stored JSON keys match
            // the C# member names.
            NamingStrategy = new global::Newtonsoft.Json.Serialization.DefaultNamingStrategy()
        },
        ReferenceLoopHandling = global::Newtonsoft.Json.ReferenceLoopHandling.Ignore,
        Converters = { new NormalizingStringConverter(new MapperSettings { TrimWhiteSpace = TrimWhiteSpace, ParseEmptyStringToNull = ParseEmptyStringToNull }) }
    };

    /// <summary>Applies <see cref="Normalize"/> to every string value written or read.</summary>
    sealed class NormalizingStringConverter : global::Newtonsoft.Json.JsonConverter<string?>
    {
        readonly MapperSettings _settings;
        public NormalizingStringConverter(MapperSettings settings) => _settings = settings;

        public override void WriteJson(global::Newtonsoft.Json.JsonWriter writer, string? value, global::Newtonsoft.Json.JsonSerializer serializer)
            => writer.WriteValue(_settings.Normalize(value));

        /// <summary>
        /// A JSON null token gives a null reader value, which Normalize passes straight through.
        /// </summary>
        public override string? ReadJson(global::Newtonsoft.Json.JsonReader reader, System.Type objectType, string? existingValue,
                                         bool hasExistingValue, global::Newtonsoft.Json.JsonSerializer serializer)
            => _settings.Normalize((string?)reader.Value);
    }

    /// <summary>
    /// With both flags on, "  hi " becomes "hi" and "   " becomes null; with only
    /// ParseEmptyStringToNull set, "   " is kept as is.
    /// </summary>
    internal string? Normalize(string? value)
    {
        if (value is null) return null;

        // Trimming runs first so a whitespace-only string counts as empty in the next check.
        if (TrimWhiteSpace)
            value = value.Trim();

        if (ParseEmptyStringToNull && value.Length == 0)
            return null;

        return value;
    }
    #endregion
}
