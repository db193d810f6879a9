/*
 * Builds the body for the POS userWallets call. Serialized, it nests as request, then authData,
 * then credential and searchScope.
 */
using Newtonsoft.Json;

namespace ObriRel.BizLoyalty.DTOs
{
    public class UserWalletsRequest
    {
        [JsonProperty("request")]
        public Request Request;

        public UserWalletsRequest(string credential)
        {
            // The credential is the card number or phone passed to GetUserInfo, and searchScope is
            // always sent as 1 from here.
            Request = new Request(new AuthData(credential, 1));
        }
    }

    public class Request
    {
        [JsonProperty("authData")]
        public AuthData AuthData;
        public Request(AuthData authData)
        {
            AuthData = authData;
        }
    }

    public class AuthData
    {
        [JsonProperty("credential")]
        public string Credential;

        [JsonProperty("searchScope")] 
        public int SearchScope;
        public AuthData(string credential, int searchScope)
        {
            Credential = credential;
            SearchScope = searchScope;
        }
    }
}
