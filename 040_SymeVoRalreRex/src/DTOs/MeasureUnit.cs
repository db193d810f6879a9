/*
 * JSON shape of a measure unit. Its members are public fields, which Newtonsoft binds through
 * their JsonProperty attributes.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.RalreRex.DTOs
{
    internal class MeasureUnit
    {
        [JsonProperty("rootType")]
        public string RootType;

        [JsonProperty("id")]
        public Guid Id;

        [JsonProperty("deleted")]
        public bool Deleted;

        [JsonProperty("code")]
        public string Code;

        [JsonProperty("name")]
        public string Name;
    }
}
