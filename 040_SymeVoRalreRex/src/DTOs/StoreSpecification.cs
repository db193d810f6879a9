/*
 * Fixed department specification: each read returns a new empty department list, and inverse is
 * always true.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SymeVo.RalreRex.DTOs
{
    internal class StoreSpecification
    {
        [JsonProperty("departments")]
        public List<Guid> Departments => new List<Guid>();

        [JsonProperty("inverse")]
        public bool Inverse => true;
    }
}
