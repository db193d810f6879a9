using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Responses
{
    // Класс базовой структуры ответа
    public class Response
    {
        // Название ошибки
        [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
        public string Error;

        // Сообщение об ошибке
        [JsonProperty("errorDescription", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorDescription;

        // ID запроса операции batch
        [JsonProperty("correlationId")]
        public Guid CorrelationId { get; set; }
    }
}
