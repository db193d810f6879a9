/*
 * JSON shape of a product group, with an optional visibility filter of department ids and an
 * excluding flag.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SymeVo.RalreRex.DTOs
{
    internal class ProductGroupDto
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Left out of the JSON when null.
        /// </summary>
        [JsonProperty("visibilityFilter", NullValueHandling = NullValueHandling.Ignore)]
        public VisibilityFilter VisibilityFilter { get; set; }
    }

    public class VisibilityFilter
    {
        [JsonProperty("departments")]
        public List<Guid> Departments { get; set; }

        [JsonProperty("excluding")]
        public bool Excluding { get; set; }
    }
}
