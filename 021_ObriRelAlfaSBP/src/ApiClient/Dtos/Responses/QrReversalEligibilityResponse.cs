#nullable enable
using System.Text.Json.Serialization;

namespace ObriRel.AlfaSBP.ApiClient.Dtos.Responses
{
    /// <summary>
    /// Представляет ответ на запрос возможности отмены QR-платежа в системе Альфа-СБП.
    /// </summary>
    public record QrReversalEligibilityResponse(
        [property: JsonPropertyName("ErrorCode")]
        int ErrorCode,

        [property: JsonPropertyName("TermNo")]
        int TermNo,

        [property: JsonPropertyName("message")]
        string Message,

        [property: JsonPropertyName("payerBnkBIC")]
        string PayerBnkBIC,

        [property: JsonPropertyName("payerBnkName")]
        string PayerBnkName,

        [property: JsonPropertyName("payerId")]
        string PayerId,

        [property: JsonPropertyName("payerPam")]
        string PayerPam,

        [property: JsonPropertyName("payrrn")]
        string Payrrn,

        [property: JsonPropertyName("qrcId")]
        string QrcId,

        [property: JsonPropertyName("trxDT")]
        long TrxDT,

        [property: JsonPropertyName("trxId")]
        string TrxId,

        [property: JsonPropertyName("restAmount")]
        string RestAmount
    );
}
