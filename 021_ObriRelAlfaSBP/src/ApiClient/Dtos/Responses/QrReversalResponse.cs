using System.Text.Json.Serialization;

namespace ObriRel.AlfaSBP.ApiClient.Dtos.Responses;

/// <summary>
/// Ответ на запрос возврата QR-платежа.
/// </summary>
public record QrReversalResponse
(
    [property: JsonPropertyName("ErrorCode")]
    int ErrorCode,

    [property: JsonPropertyName("TermNo")]
    int TermNo,

    [property: JsonPropertyName("amount")]
    int Amount,

    [property: JsonPropertyName("currency")]
    string Currency,

    [property: JsonPropertyName("message")]
    string Message,

    [property: JsonPropertyName("messageID")]
    string MessageID,

    [property: JsonPropertyName("payrrn")]
    string Payrrn,

    [property: JsonPropertyName("trxDT")]
    long TrxDT,

    [property: JsonPropertyName("trxId")]
    string TrxId,

    [property: JsonPropertyName("restAmount")]
    string RestAmount
);
