/*
 * Shape of the 1C client-lookup reply, read by Newtonsoft.Json with snake_case names; the default
 * instance ApiClient returns on failures has Result false and null Data.
 */
using Newtonsoft.Json;

namespace SymeVo.Plugin.Talbetia.ApiClient.Models
{
    public class GetIikoBarClientResp
    {
        [JsonProperty("result")]
        public bool Result { get; set; }

        [JsonProperty("data")]
        public Data Data { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }

        [JsonProperty("error_message")]
        public string ErrorMessage { get; set; }
    }

    public class Data
    {
        [JsonProperty("token_found")]
        public bool TokenFound { get; set; }

        [JsonProperty("user_token")]
        public string UserToken { get; set; }

        [JsonProperty("comment")]
        public string ErrorComment { get; set; }
    }
}
