using System.Text.Json.Serialization;

namespace ObriRel.AlfaSBP.ApiClient.Dtos.Requests;

/// <summary>
/// Запрос на отмену операции (реверс).
/// </summary>
public record QrReversalRequest(
  [property: JsonPropertyName("TermNo")] string TermNo,
  [property: JsonPropertyName("qrcId")] string QrcId,
  [property: JsonPropertyName("payrrn")] string Payrrn,
  [property: JsonPropertyName("messageID")] string MessageID,
  [property: JsonPropertyName("command")] string Command = "QRCreversal"
);
