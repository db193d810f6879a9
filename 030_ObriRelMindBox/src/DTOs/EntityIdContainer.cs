/*
 * Holds a string-keyed id map that most DTOs share, serialized as "ids". Lookups return null
 * instead of throwing, and a post-deserialize hook puts back an empty map when the JSON gives
 * null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ObriRel.MindBox.DTOs
{
    public class SafeDictionary : Dictionary<string, string>
    {
        /// <summary>
        /// The new keyword hides the base indexer, so this one applies only when the static type is
        /// SafeDictionary; a missing key reads as null.
        /// </summary>
        public new string this[string key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }

    public class EntityIdContainer
    {
        [JsonProperty("ids", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public SafeDictionary Ids { get; set; } = new SafeDictionary();


        public string GetId(string propName)
        {
            if (Ids == null) return null;
            return Ids.TryGetValue(propName, out var value) ? value : null;
        }

        public EntityIdContainer SetId(string propName, string propValue)
        {
            Ids[propName] = propValue;
            return this;
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (Ids == null)
            {
                Ids = new SafeDictionary();
            }
        }
    }
}
