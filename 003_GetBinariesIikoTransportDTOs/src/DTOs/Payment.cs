/*
 * Describes a payment or tip line of an order, plus the extra data some payments carry.
 * Non-nullable members such as Sum, PaymentTypeId and the two external flags are always
 * serialized. Null optional members are skipped.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.DTOs
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Payment
    {
        [JsonProperty("paymentTypeKind")]
        public string PaymentTypeKind { get; set; }
        [JsonProperty("sum")]
        public decimal Sum { get; set; }
        [JsonProperty("tipsTypeId")]
        public Guid? TipsTypeId { get; set; }
        [JsonProperty("number")]
        public string? Number { get; set; }
        [JsonProperty("paymentTypeId")]
        public Guid PaymentTypeId { get; set; }
        [JsonProperty("isProcessedExternally")]
        public bool IsProcessedExternally { get; set; }
        [JsonProperty("isFiscalizedExternally")]
        public bool IsFiscalizedExternally { get; set; }
        [JsonProperty("paymentAdditionalData")]
        public PaymentAdditionalData? PaymentAdditionalData { get; set; }

        public Payment()
        {

        }

        /// <summary>
        /// Both external flags default to false, and the card number is stored in Number. The
        /// additional data and tipsTypeId are optional and are omitted when null.
        /// </summary>
        public Payment(string paymentTypeKind, Guid paymentTypeId, decimal sum, bool isProcessedExternally = false, bool isFiscalizedExternally = false, PaymentAdditionalData? paymentAdditionalData = null, string? cardNumber = null, Guid? tipsTypeId = null)
        {
            PaymentTypeKind = paymentTypeKind;
            PaymentTypeId = paymentTypeId;
            Number = cardNumber;
            Sum = sum;
            IsProcessedExternally = isProcessedExternally;
            IsFiscalizedExternally = isFiscalizedExternally;
            TipsTypeId = tipsTypeId;
            PaymentAdditionalData = paymentAdditionalData;
        }
    }

    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class PaymentAdditionalData
    {
        [JsonProperty("credential")]
        public string? Credential { get; set; }
        [JsonProperty("searchScope")]
        public string? SearchScope { get; set; }
        [JsonProperty("type")]
        public string? Type { get; set; }

        public PaymentAdditionalData()
        {

        }

        /// <summary>
        /// Defaults to a phone search scope and a fixed type string, so a caller passing only a
        /// credential gets a phone lookup. A null credential is left out of the JSON.
        /// </summary>
        public PaymentAdditionalData(string? credential, string searchScope = "phone", string type = "iikoCard")
        {
            Type = type;
            SearchScope = searchScope;
            Credential = credential;
        }
    }
}
