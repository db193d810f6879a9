/*
 * Carries the token, the store department and the phone for a guest lookup, and a null phone is
 * written as JSON null.
 */
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Requests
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
