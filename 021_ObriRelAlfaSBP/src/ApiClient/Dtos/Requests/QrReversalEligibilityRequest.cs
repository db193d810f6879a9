using System.Text.Json.Serialization;

namespace ObriRel.AlfaSBP.ApiClient.Dtos.Requests;

/// <summary>
/// Запрос проверки возможности отмены (данные реверса).
/// </summary>
public record QrReversalEligibilityRequest(
  [property: JsonPropertyName("TermNo")] string TermNo,
  [property: JsonPropertyName("qrcId")] string QrcId,
  [property: JsonPropertyName("payrrn")] string Payrrn,
  [property: JsonPropertyName("trxId")] string TrxId,
  [property: JsonPropertyName("trxDT")] string TrxDT,
  [property: JsonPropertyName("messageID")] string MessageID,
  [property: JsonPropertyName("command")] string Command = "GetQRCreversalData"
);
