/*
 * Authentication response holding the token and its lifetime in seconds, plus the inherited
 * response fields.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class CapillaryAuthResponseDTO : ResponseDTO
    {
        [Newtonsoft.Json.JsonProperty("authToken")]
        public string AuthToken { get; set; }

        [Newtonsoft.Json.JsonProperty("ttlSeconds")]
        public int TtlSeconds { get; set; }
    }
}
