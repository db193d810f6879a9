/*
 * Tip payment entry shaped like Payment, plus a tips type id; nothing ignores nulls, so null
 * strings are written as JSON null.
 */
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals;

public class Tip
{
    [JsonProperty("paymentTypeKind")] public string PaymentTypeKind;
    [JsonProperty("tipsTypeId")] public string TipsTypeId;
    /// <summary>
    /// Whole-number sum, so fractional amounts cannot be represented here.
    /// </summary>
    [JsonProperty("sum")] public int Sum;
    [JsonProperty("paymentTypeId")] public string PaymentTypeId;

    [JsonProperty("isProcessedExternally")]
    public bool IsProcessedExternally;

    [JsonProperty("paymentAdditionalData")]
    public PaymentAdditionalData PaymentAdditionalData;

    [JsonProperty("isFiscalizedExternally")]
    public bool IsFiscalizedExternally;

    [JsonProperty("isPrepay")] public bool IsPrepay;
}
