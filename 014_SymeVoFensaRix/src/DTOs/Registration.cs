using Newtonsoft.Json;

namespace SymeVo.FensaRix.DTOs
{
    /// <summary> Plugin registration request structure. </summary>
    class RegistrationRequest
    {
        [JsonProperty("OrganizationId")]
        public string OrganizationId;

        [JsonProperty("OrganizationName")]
        public string OrganizationName;

        /// <summary>
        /// Parameterless constructor for deserialization. Both fields stay null until they are set.
        /// </summary>
        public RegistrationRequest()
        {

        }
        /// <summary> Plugin registration request constructor. </summary>
        /// <param name="organizationId"> Organization Id settings. </param>
        /// <param name="organizationName"> Organization Name settings. </param>
        public RegistrationRequest(string organizationId, string organizationName)
        {
            // The values are stored as given. Unlike other requests, the ID is not taken from the
            // terminals group here.
            OrganizationId = organizationId;
            OrganizationName = organizationName;
        }
    }

    /// <summary> Plugin registration response structure. </summary>
    class RegistrationResponse : Response { }
}
