using Newtonsoft.Json;

namespace SymeVo.FensaRix.DTOs
{
    /// <summary> Identification request structure. </summary>
    class IdentifyRequest
    {
        /// <summary> Identify request constructor. </summary>
        /// <param name="identificator"> Card, Phone and etc. </param>
        public IdentifyRequest(string identificator)
        {
            Identificator = identificator;
        }

        /// <summary>
        /// Serialized as "Phone" whatever kind of identifier is passed in.
        /// </summary>
        [JsonProperty("Phone")]
        public string Identificator { get; set; }
    }
}
