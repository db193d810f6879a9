/*
 * Wallet login response that wraps the nested authorization result beside the inherited response
 * fields.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class WalletsAuthResponseDTO : ResponseDTO
    {
        [Newtonsoft.Json.JsonProperty("postAuthorizationResponses")]
        public PostAuthorizationResponses PostAuthorizationResponses { get; set; }
    }
}
