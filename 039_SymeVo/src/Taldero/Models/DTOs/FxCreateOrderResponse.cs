using System;
using Newtonsoft.Json;

namespace SymeVo.Taldero.Models.DTOs
{
    /// <summary>
    /// Object to parse response from create order API.
    /// </summary>
    [JsonObject("order")]
    public class FxCreateOrderResponse
    {
        /// <summary>
        /// Fx order Id.
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Fx server Id.
        /// </summary>
        [JsonProperty("idServer")]
        public int IdServer { get; set; }
    }
}
