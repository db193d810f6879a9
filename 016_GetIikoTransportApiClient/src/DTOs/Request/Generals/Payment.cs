/*
 * Order payment entry; the class-level setting drops null reference fields such as the kind and
 * additional data, while value fields are always written.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Request.Generals;

[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
public class Payment
{
    [JsonProperty("paymentTypeKind")] public string PaymentTypeKind;
    [JsonProperty("sum")] public decimal Sum;
    [JsonProperty("paymentTypeId")] public Guid PaymentTypeId;

    [JsonProperty("isProcessedExternally")]
    public bool IsProcessedExternally;

    [JsonProperty("paymentAdditionalData")]
    public PaymentAdditionalData PaymentAdditionalData;

    [JsonProperty("isFiscalizedExternally")]
    public bool IsFiscalizedExternally;

    [JsonProperty("isPrepay")] public bool IsPrepay;

    /// <summary>
    /// Empty constructor for the serializer and for object initializers; every field keeps its
    /// default.
    /// </summary>
    public Payment()
    {
        
    }

    /// <summary>
    /// Fills every field except IsPrepay, which stays false unless set afterwards; the flags
    /// default to false and additional data to null.
    /// </summary>
    public Payment(string paymentTypeKind, Guid paymentTypeId, decimal sum, bool isProcessedExternally = false,
        bool isFiscalizedExternally = false, PaymentAdditionalData paymentAdditionalData = null)
    {
        PaymentTypeKind = paymentTypeKind;
        PaymentTypeId = paymentTypeId;
        Sum = sum;
        IsProcessedExternally = isProcessedExternally;
        IsFiscalizedExternally = isFiscalizedExternally;
        PaymentAdditionalData = paymentAdditionalData;
        
    }
}
