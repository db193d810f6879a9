/*
 * Holds one named string parameter, mapped by Newtonsoft.Json to the "key" and "value" members,
 * and compares two instances by value over both strings.
 */
namespace SymeVo.Sydafen.DTOs
{
    using Newtonsoft.Json;

    public class ExternalData : System.IEquatable<ExternalData>
    {
        public ExternalData()
        { }

        public ExternalData(string key, string value)
        {
            Key = key;
            Value = value;
        }

        #region Fields

        /// <summary>
        /// Наименование параметра
        /// </summary>
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Значение параметра
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        #endregion

        public override bool Equals(object obj)
        {
            // Any obj that is null or not an ExternalData becomes null through the as cast, so the
            // typed overload returns false for it.
            return Equals(obj as ExternalData);
        }

        public bool Equals(ExternalData other)
        {
            if (other == null)
            {
                return false;
            }

            // Key and Value must be non-null on this instance, because their own Equals is called
            // directly. A null Key or Value on the other instance simply compares unequal.
            return Key.Equals(other.Key) &&
                   Value.Equals(other.Value);
        }
    }
}
