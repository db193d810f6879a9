using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Responses
{
    /// <summary>
    /// Declares its own Error and ErrorDescription properties, which hide the base fields mapped to
    /// "error" and "errorDescription".
    /// </summary>
    public class ErrorResponse : Response
    {
        // Сообщение об ошибке в случае 404 кода ответа апи (usually return from Authorize method)
        [JsonProperty("errorDescription")]
        public string ErrorDescription { get; set; }

        // Сообщение об ошибке (usually return from Authorize method)
        [JsonProperty("Error")]
        public string Error { get; set; }

        // Сообщение об ошибке (возвращается из большенства методов)
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
