/*
 * Credentials body whose store department id, key and pin code are copied from Settings.Default
 * when an instance is constructed, so a later change to the settings needs a new instance. All
 * three are serialized as JSON integers.
 */
using ObriRel.Loyalty.Briraria.SailPlay.Properties;
using Newtonsoft.Json;

namespace ObriRel.Loyalty.Briraria.SailPlay.ApiClient.DTOs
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
