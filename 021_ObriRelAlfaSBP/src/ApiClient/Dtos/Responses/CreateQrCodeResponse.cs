#nullable enable
using System.Text.Json.Serialization;

namespace ObriRel.AlfaSBP.ApiClient.Dtos.Responses
{
    /// <summary>
    /// Результат регистрации счета и генерации QR-кода.
    /// </summary>
    public record CreateQrCodeResponse(
        [property: JsonPropertyName("ErrorCode")]
        int ErrorCode,

        [property: JsonPropertyName("TermNo")]
        int TermNo,

        [property: JsonPropertyName("image")]
        string Image,

        [property: JsonPropertyName("message")]
        string Message,

        [property: JsonPropertyName("messageID")]
        string MessageID,

        [property: JsonPropertyName("payload")]
        string Payload,

        [property: JsonPropertyName("payrrn")]
        string Payrrn,

        [property: JsonPropertyName("qrcId")]
        string QrcId,

        [property: JsonPropertyName("status")]
        string Status
    );
}
