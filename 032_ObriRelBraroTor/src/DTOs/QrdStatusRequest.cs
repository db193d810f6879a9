/*
 * Builds the status-polling request for a QR code from its creation response. It copies sourceId,
 * operationId and qrcId, and attaches a new PaymentData stamped with operation PAY.
 */
using Newtonsoft.Json;

namespace ObriRel.BraroTor.DTOs
{
    public class QrdStatusRequest
    {
        [JsonProperty("sourceId")]
        public string SourceId { get; set; }

        [JsonProperty("operationId")]
        public string OperationId { get; set; }

        [JsonProperty("qrcId")]
        public string QrcId { get; set; } // Содержит идентификатор QR-кода. Будет доступен, если операция создания QR-кода завершена успешно ("code": "SUCCESS")

        [JsonProperty("paymentData")]
        public PaymentData PaymentData { get; set; }

        public QrdStatusRequest(QrResponse qrResponse)
        {
            SourceId = qrResponse.SourceId;
            OperationId = qrResponse.OperationId;
            // qrResponse.Data must be set; if it is null, this line throws a
            // NullReferenceException.
            QrcId = qrResponse.Data.QrcId;
            PaymentData = new PaymentData("PAY");
        }
    }
}
