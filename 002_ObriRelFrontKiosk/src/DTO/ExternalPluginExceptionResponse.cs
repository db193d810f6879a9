namespace ObriRel.Front.Kiosk.DTO
{
    using Newtonsoft.Json;

    /// <summary>
    /// Ответ, полученный в результате ошибки
    /// </summary>
    public class ExternalPluginExceptionResponse
    {
        /// <summary>
        /// Результат запроса
        /// </summary>
        [JsonProperty("Success")]
        public bool Success { get; set; }
        
        /// <summary>
        /// Исключения внешнего плагина
        /// </summary>
        [JsonProperty("Exception")]
        public ExternalPluginException Exception { get; set; }
        
        /// <summary>
        /// Параметры возвращаемые в конце запроса
        /// </summary>
        [JsonProperty("Params")]
        public object Params { get; set; }
    }
}
