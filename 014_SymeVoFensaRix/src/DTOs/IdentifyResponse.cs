using SymeVo.FensaRix.Enums;
using Newtonsoft.Json;

namespace SymeVo.FensaRix.DTOs
{
    /// <summary> Identification response data. </summary>
    class IdentifyResponse : Response
    {
        /// <summary> Client name. </summary>
        [JsonProperty("Lastname")]
        public string Lastname;

        /// <summary> Client firstname. </summary>
        [JsonProperty("Firstname")]
        public string Firstname;

        /// <summary> Client MiddleName. </summary>
        [JsonProperty("MiddleName")]
        public string MiddleName;

        /// <summary> Phone. </summary>
        [JsonProperty("Phone")]
        public string Phone;

        /// <summary>
        /// The ClientId sent later in write-off and purchase requests.
        /// </summary>
        [JsonProperty("ClientId")]
        public int ClientId;

        /// <summary>
        /// Declared as int, so a fractional balance in the JSON will not deserialize into this
        /// field.
        /// </summary>
        [JsonProperty("BonusBalance")]
        public int BonusBalance;

     
    }
}
