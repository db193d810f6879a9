namespace ObriRel.Front.Kiosk.DTO
{
    using Newtonsoft.Json;

    /// <summary>
    /// Класс, содержащий информацию об исключении, возникшем при вызове метода плагина
    /// </summary>
    public class ExternalPluginException
    {
        /// <summary>
        /// Код ошибки
        /// </summary>
        [JsonProperty("Code")]
        public int Code { get; set; }

        /// <summary>
        /// Название ошибки
        /// </summary>
        [JsonProperty("Error")]
        public string Error { get; set; }

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        [JsonProperty("Message")]
        public string Message { get; set; }

        /// <summary>
        /// Данные, передающиеся при возникновении исключения (см. Data)
        /// </summary>
        [JsonProperty("Data")]
        public object Data { get; set; }
        
        /// <summary>
        /// Внутреннее исключение (см. InnerException)
        /// </summary>
        [JsonProperty("InnerException")]
        public object InnerException { get; set; }

        /// <summary>
        /// Трейс стека (см. StackTrace)
        /// </summary>
        [JsonProperty("StackTrace")]
        public object StackTrace { get; set; }

        /// <summary>
        /// Ссылка на файл, в котором расписывается ошибка (см. HelpLink)
        /// </summary>
        [JsonProperty("HelpLink")]
        public object HelpLink { get; set; }

        /// <summary>
        /// Источник возникновения ошибки (см. Source)
        /// </summary>
        [JsonProperty("Source")]
        public object Source { get; set; }

        /// <summary>
        /// ХResult (см. HResult)
        /// </summary>
        [JsonProperty("HResult")]
        public int HResult { get; set; }
    }
}
