/*
 * Placeholder with ids and a JSON list of content items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.MindBox.DTOs
{
    public class Placeholder : EntityIdContainer
    {
        [JsonProperty("content")]
        public List<Content> Content { get; set; }
    }
}
