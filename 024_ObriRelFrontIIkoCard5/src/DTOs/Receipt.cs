/*
 * Holds a receipt template string and the named string arguments that go with it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class Receipt
    {
        [JsonProperty("template")]
        public string Template { get; set; }
        [JsonProperty("arguments")]
        public Dictionary<string, string> Arguments { get; set; }
    }
}
