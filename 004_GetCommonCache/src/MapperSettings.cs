namespace Get.Common.Cache
{
    /// <summary>
    /// Mapper settings for Bson serialisation [null = no changes] used in LiteDatabaseCollection
    /// </summary>
    public class MapperSettings
    {
        /// <summary>
        /// All options default to false; they are only applied when an instance is passed, and then
        /// they overwrite the global mapper flags.
        /// </summary>
        public MapperSettings(bool parseEmptyStringToNull = false, bool trimWhiteSpace = false, bool serializeNullValues = false)
        {
            ParseEmptyStringToNull = parseEmptyStringToNull;
            TrimWhiteSpace = trimWhiteSpace;
            SerializeNullValues = serializeNullValues;
        }

        public bool ParseEmptyStringToNull { get; private set; }
        public bool TrimWhiteSpace { get; private set; }
        public bool SerializeNullValues { get; private set; }
    }
}
