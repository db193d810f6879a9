using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals
{
    /// <summary>
    /// Настройки создания заказа
    /// </summary>
    public class CreateOrderSettings
    {
        /// <summary>
        /// Печатать на сервитьорском транспорте
        /// </summary>
        [JsonProperty("servicePrint", NullValueHandling = NullValueHandling.Ignore)]
        public bool? ServicePrint;

        /// <summary>
        /// Таймаут отправки на сервитьорский транспорт
        /// </summary>
        [JsonProperty("transportToFrontTimeout", NullValueHandling = NullValueHandling.Ignore)]
        public int? TransportToFrontTimeout;

        /// <summary>
        /// Проверять стоп-лист
        /// </summary> 
        [JsonProperty("checkStopList")]
        public bool CheckStopList;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="checkStopList">Проверять стоп-лист</param>
        /// <param name="transportToFrontTimeout">Таймаут отправки на сервитьорский транспорт</param>
        /// <param name="servicePrint">Печатать на сервитьорском транспорте</param>
        public CreateOrderSettings(bool checkStopList, int? transportToFrontTimeout = null, bool? servicePrint = null)
        {
            // checkStopList is always written to JSON, so false is sent explicitly rather than
            // left out.
            CheckStopList = checkStopList;
            // A null timeout leaves transportToFrontTimeout out of the JSON entirely.
            TransportToFrontTimeout = transportToFrontTimeout;
            // A null servicePrint is omitted from the JSON, so the receiving side applies its own
            // default.
            ServicePrint = servicePrint;
        }

        /// <summary>
        /// Конструктор без признака печати
        /// </summary>
        /// <param name="checkStopList">Проверять стоп-лист</param>
        /// <param name="transportToFrontTimeout">Таймаут отправки на сервитьорский транспорт</param>
        public CreateOrderSettings(bool checkStopList, int? transportToFrontTimeout = null)
        {
            CheckStopList = checkStopList;
            TransportToFrontTimeout = transportToFrontTimeout;
            // Null here means servicePrint is never sent from this constructor.
            ServicePrint = null;
        }
    }
}
