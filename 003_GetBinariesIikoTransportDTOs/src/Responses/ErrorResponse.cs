/*
 * Error reply: a description, an error string under capital-E "Error", and the inherited
 * correlation id.
 */
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class ErrorResponse : Response
    {
        [JsonProperty(PropertyName = "errorDescription")]
        public string ErrorDescription { get; set; }


        [JsonProperty(PropertyName = "Error")]
        public string Error { get; set; }

    }
}
