using Newtonsoft.Json;

namespace ObriRel.BraroTor.DTOs
{
    /// <summary>
    /// Ответ на создание QR-кода
    /// </summary>
    public class QrResponse : ApiResponse
    {
        /// <summary>
        /// Идентификатор операции в списке операций, куда будет сохранен созданный QR-код. 
        /// Будет присутствовать только при code = SUCCESS.
        /// </summary>
        [JsonProperty("operationId")]
        public string OperationId { get; set; }

        /// <summary>
        /// Holds the QR code id needed for status polling; the whole response is stored with the
        /// order.
        /// </summary>
        [JsonProperty("data")]
        public Data Data { get; set; }
    }
}
