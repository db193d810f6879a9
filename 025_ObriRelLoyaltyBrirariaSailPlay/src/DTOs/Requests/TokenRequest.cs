/*
 * Assembles the token request body from three values read from Settings.Default when the object is
 * constructed, so later changes to settings do not reach an existing instance.
 */
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.DTOs.Requests
{
    public class TokenRequest
    {
        public TokenRequest()
        {
            StoreDepartmentId = Settings.Default.StoreDepartmentId;
            StoreDepartmentKey = Settings.Default.StoreDepartmentKey;
            PinCode = Settings.Default.PinCode;
        }

        [JsonProperty("store_department_id")]
        public int StoreDepartmentId { get; set; }

        [JsonProperty("store_department_key")]
        public int StoreDepartmentKey { get; set; }

        [JsonProperty("pin_code")]
        public int PinCode { get; set; }
    }
}
