/*
 * Error body with a short error text and a longer detail text.
 */
namespace Get.Plugins.BravaTec.DTOs
{
    public class ExternalDBErrorResponseDTO
    {
        [Newtonsoft.Json.JsonProperty("error")]
        public string Error { get; set; }

        [Newtonsoft.Json.JsonProperty("detail")]
        public string Detail { get; set; }
    }
}
