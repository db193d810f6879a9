/*
 * Status reply for a QR payment: the inherited code and message, plus operation id, QR data and
 * payment requisites.
 */
using Newtonsoft.Json;

namespace ObriRel.BraroTor.DTOs
{
    public class QrdStatusResponse : ApiResponse
    {
        [JsonProperty("operationId")]
        public string OperationId { get; set; }

        [JsonProperty("data")]
        public Data Data { get; set; }

        [JsonProperty("paymentdata")]
        public PaymentData PaymentData { get; set; }
    }
}
