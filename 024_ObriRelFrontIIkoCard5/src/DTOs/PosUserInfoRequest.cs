/*
 * Builds a user lookup body that nests the phone as the credential under request and authData. It
 * always sends searchScope 1.
 */
using Newtonsoft.Json;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class PosUserInfoRequest
    {
        public PosUserInfoRequest(string phone)
        {
            Request = new AuthDataRequest(phone);
        }

        [JsonProperty("request")]
        public AuthDataRequest Request { get; set; }
    }

    public class AuthDataRequest
    {
        public AuthDataRequest(string phone)
        {
            AuthData = new AuthData(phone);
        }

        [JsonProperty("authData")]
        public AuthData AuthData { get; set; }
    }

    public class AuthData
    {
        public AuthData(string phone)
        {
            Credential = phone;
        }

        [JsonProperty("credential")]
        public string Credential { get; set; }

        /// <summary>
        /// The searchScope value is computed and has no setter, so it cannot be changed per
        /// request.
        /// </summary>
        [JsonProperty("searchScope")]
        public int SearchScope => 1;

    }
}
