/*
 * Holds a single key/value pair that serializes to JSON as "key" and "value" and has value
 * equality: two instances are equal when both Key and Value match as ordinal string comparisons.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class ExternalData : IEquatable<ExternalData>
    {
        [JsonProperty("key")]
        public string Key { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }

        public ExternalData()
        { }

        public ExternalData(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Any object that is not an ExternalData becomes null through the cast, so the typed
        /// overload returns false for it.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as ExternalData);
        public bool Equals(ExternalData other)
        {
            if (other is null)
                return false;

            return Key.Equals(other.Key) && Value.Equals(other.Value);
        }
    }
}
