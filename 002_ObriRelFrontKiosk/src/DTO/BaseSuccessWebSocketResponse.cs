namespace ObriRel.Front.Kiosk.DTO
{
    using Newtonsoft.Json;

    /// <summary>
    /// Базовая сущность успешного ответа. Содержит статус ответа
    /// </summary>
    public class BaseSuccessWebSocketResponse
    {
        /// <summary>
        /// Статус успешного ответа
        /// </summary>
        public const string SuccessStatus = "OK";

        /// <summary>
        /// Для ошибок формируется отдельная модель, но если возникают проблемы с ней
        /// можно будет использовать базовый объект с этим статусом
        /// </summary>
        public const string ErrorStatus = "ERROR";

        /// <summary>
        /// Конструктор с указанием статуса
        /// </summary>
        /// <param name="status"></param>
        public BaseSuccessWebSocketResponse(string status)
        {
            // Normally SuccessStatus or ErrorStatus.
            this.Status = status;
        }

        /// <summary>
        /// Статус ответа
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
