/*
 * JSON reply to product creation: a result string, optional errors and one Response object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SymeVo.RalreRex.DTOs
{
    internal class CreateProductResponse
    {
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// A null list is left out when this object is serialized.
        /// </summary>
        [JsonProperty("errors", NullValueHandling = NullValueHandling.Ignore)]
        public List<ResponseError> Errors { get; set; }

        [JsonProperty("response")]
        public Response Response { get; set; }
    }
}
