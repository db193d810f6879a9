/*
 * Login exchange types. The request reads the user name and password from settings each time it is
 * serialized. The response carries the token that QMApiClient sends as a header. The error reply
 * supplies the message that becomes the thrown exception text.
 */
using Newtonsoft.Json;
using SymeVo.QualityMark.Properties;

namespace SymeVo.QualityMark.QualityMark.Models
{
    public class QmTokenRequest
    {
        [JsonProperty("username")]
        public string Username => Settings.Default.User; 

        [JsonProperty("password")]
        public string Password => Settings.Default.Pass;
    }

    public class QmTokenResponse
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("expires_at")]
        public int ExpiresAt { get; set; }
    }

    public class QmErrorResponse
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
