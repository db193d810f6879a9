using System.Text.Json.Serialization;

namespace ObriRel.AlfaSBP.ApiClient.Dtos.Requests;

/// <summary>
/// Запрос на создание QR-кода СБП.
/// </summary>
public record CreateQrCodeRequest(
  // № терминала
  [property: JsonPropertyName("TermNo")] string TermNo,
  // Время жизни QR-кода
  [property: JsonPropertyName("qrTtl")] string QrTtl,
  // Сумма
  [property: JsonPropertyName("amount")] long Amount,
  // Номер заказа
  [property: JsonPropertyName("OrderNumber")] string OrderNumber,
  // Назначение платежа
  [property: JsonPropertyName("paymentPurpose")] string PaymentPurpose,
  // Идентификатор сообщения
  [property: JsonPropertyName("messageID")] string MessageID,
  // Команда (фиксированная для операции создания)
  [property: JsonPropertyName("command")] string Command = "GetQRCd",
  // Валюта (по умолчанию RUB)
  [property: JsonPropertyName("currency")] string Currency = "RUB",
  // Тип совершения операции (по умолчанию 02)
  [property: JsonPropertyName("qrcType")] string QrcType = "02"
);
