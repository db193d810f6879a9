namespace ObriRel.Front.Kiosk.DTO
{
    using Newtonsoft.Json;

    /// <summary>
    /// Ответ плагина
    /// </summary>
    public class ExternalPluginResponse
    {
        /// <summary>
        /// Признак успешного завершения команды
        /// </summary>
        [JsonProperty("Success")]
        public bool Success { get; set; }

        /// <summary>
        /// Объект, содержащий данные об исключении
        /// </summary>
        [JsonProperty("Exception")]
        public ExternalPluginException Exception { get; set; }

        /// <summary>
        /// Параметры вызываемого метода
        /// </summary>
        [JsonProperty("Params")]
        public object Params { get; set; }
    }
}
