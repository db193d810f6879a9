using System.Text.Json.Serialization;

namespace ObriRel.AlfaSBP.ApiClient.Dtos.Responses;

/// <summary>
/// Ответ на запрос статуса QR-платежа.
/// </summary>
public record QrPaymentStatusResponse
(
    [property: JsonPropertyName("ErrorCode")]
    int ErrorCode,

    [property: JsonPropertyName("message")]
    string Message,

    [property: JsonPropertyName("qrcId")]
    string QrcId,

    [property: JsonPropertyName("status")]
    string Status,

    [property: JsonPropertyName("trxId")]
    string TrxId,

    [property: JsonPropertyName("trxDT")]
    string TrxDT,

    [property: JsonPropertyName("payrrn")]
    string Payrrn,

    [property: JsonPropertyName("CreditDatePos")]
    string CreditDatePos,

    [property: JsonPropertyName("TermNo")]
    int TermNo,

    [property: JsonPropertyName("amount")]
    int Amount,

    [property: JsonPropertyName("currency")]
    string Currency,

    [property: JsonPropertyName("Url")]
    string Url,

    [property: JsonPropertyName("payerId")]
    string PayerId,

    [property: JsonPropertyName("kzo")]
    string Kzo,

    [property: JsonPropertyName("messageID")]
    string MessageID,

    [property: JsonPropertyName("merchantId")]
    string MerchantId
);
