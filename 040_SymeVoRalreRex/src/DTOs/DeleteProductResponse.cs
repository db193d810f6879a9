/*
 * JSON reply to product deletion. Unlike the create reply, it carries a list of Response objects.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SymeVo.RalreRex.DTOs
{
    internal class DeleteProductResponse
    {
        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("errors", NullValueHandling = NullValueHandling.Ignore)]
        public List<ResponseError> Errors { get; set; }

        [JsonProperty("response")]
        public List<Response> Response { get; set; }
    }
}
