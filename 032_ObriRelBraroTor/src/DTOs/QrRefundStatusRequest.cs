using Newtonsoft.Json;

namespace ObriRel.BraroTor.DTOs
{
    /// <summary>
    /// Запрос на получение статуса операции возврата по QR-коду
    /// </summary>
    public class QrRefundStatusRequest
    {
        /// <summary>
        /// Уникальный номер заявки на перевод. Рекомендуется формат:
        ///1-8 символы – фиксированный префикс internet;
        ///9 символ – номер филиала(0 – если нет филиала);
        ///10 – 12 символы – ID пользователя;
        ///13 – 24 символы – внутренний номер перевода, GUID;
        ///25 символ – проверочный бит.
        /// Длина от 1 до 100.Значения повторяться не должны.
        /// </summary>
        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        /// <summary>
        /// Ссылка непосредственно на платежную операцию (sourceId из исходного запроса). 
        /// </summary>
        [JsonProperty("originalId")]
        public string OriginalId { get; set; }

        /// <summary>
        /// refundId из ответа на QrRefund (Идентификатор операции возврат средств по QR-коду.) 
        /// </summary>
        [JsonProperty("refundId")]
        public string RefundId { get; set; }

        /// <summary>
        /// The caller passes a fresh source id for the status query itself.
        /// </summary>
        public QrRefundStatusRequest(QrRefundResponse qrRefundResponse, string sourseId)
        {
            SourceId = sourseId;
            // Original id is the refund response's own SourceId, not its OriginalId field.
            OriginalId = qrRefundResponse.SourceId;
            RefundId = qrRefundResponse.RefundId;
        }
    }
}
