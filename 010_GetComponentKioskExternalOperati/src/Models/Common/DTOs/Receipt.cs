/*
 * A template string plus named string arguments, both written as camelCase JSON fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.DTOs
{
    public class Receipt
    {
        [JsonProperty("template")]
        public string Template { get; set; }
        
        [JsonProperty("arguments")]
        public Dictionary<string, string> Arguments { get; set; }
    }
}
