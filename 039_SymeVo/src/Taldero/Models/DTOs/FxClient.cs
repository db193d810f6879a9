using Newtonsoft.Json;
using System;

namespace SymeVo.Taldero.Models.DTOs
{
    /// <summary>
    /// Object for handling response.
    /// </summary>
    public class FxClient
    {
        /// <summary>
        /// Client Id in taldeRo.
        /// </summary>
        [JsonProperty("client_id")]
        public int ClientId { get; set; }

        /// <summary>
        /// Phone.
        /// </summary>
        [JsonProperty("phone")]
        public string Phone { get; set; }

    }
}
