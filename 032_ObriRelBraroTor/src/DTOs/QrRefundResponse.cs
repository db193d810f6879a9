using Newtonsoft.Json;

namespace ObriRel.BraroTor.DTOs
{
    /// <summary>
    /// Refund result; the status request takes its SourceId as the original id.
    /// </summary>
    public class QrRefundResponse : ApiResponse
    {
        /// <summary>
        /// Ссылка непосредственно на платежную операцию (sourceId из исходного запроса). 
        /// </summary>
        [JsonProperty("originalId")]
        public string OriginalId { get; set; }

        /// <summary>
        /// Идентификатор операции возврат средств по QR-коду.
        /// Необходимо использовать для опроса статуса операции CheckQRRefundStatus.
        /// </summary>
        [JsonProperty("refundId")]
        public string RefundId { get; set; }

        /// <summary>
        /// Уникальный номер платежа в Системе быстрых платежей. Заполняется и возвращается, если был передан статус "ACCEPTED". 
        /// Размер поля - 28 символов. Формат:
        /// * 1 - 6 символы YYMMDD(дата создания документа);
        /// * 7 - 9 символы БИК банка плательщика;
        /// * 10 – 12 символы БИК банка получателя;
        /// * 13 – 28 символы идентификатор документа.
        /// </summary>
        [JsonProperty("trxId")]
        public string TrxId { get; set; }

        /// <summary>
        /// Платежные реквизиты. Присутствуют в случае успешной операции (в status - ACCEPTED)
        /// </summary>
        [JsonProperty("PaymentData")]
        public PaymentData PaymentData { get; set; }
    }
}
