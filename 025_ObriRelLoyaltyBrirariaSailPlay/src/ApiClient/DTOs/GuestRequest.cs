/*
 * Request body carrying an access token, an integer store department id and a user phone number,
 * serialized under snake_case keys.
 */
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
{
    public class GuestRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }
        [JsonProperty("user_phone")]
        public string UserPhone { get; set; }
    }
}
