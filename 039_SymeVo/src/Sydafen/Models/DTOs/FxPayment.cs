/*
 * Turns a point-of-sale payment item into the JSON payment record. It keeps the item and type ids
 * as strings and reduces the prepay flag and the processing status to two-way display names taken
 * from the Sydafen enums. Equality lets a null Id match only another null Id and compares the
 * other three fields as ordinal strings.
 */
using SymeVo.Sydafen.Models.Enums;
using SymeVo.Sydafen.Models.Extensions;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using System;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class FxPayment : IEquatable<FxPayment>
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("paymentTypeId")]
        public string PaymentTypeId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("status")] public string Status { get; set; }

        public FxPayment()
        {
        }

        public FxPayment(IPaymentItem paymentItem)
        {
            Id = paymentItem.Id.ToString();
            PaymentTypeId = paymentItem.Type.Id.ToString();
            // Only the IsPrepay flag decides the value, so a prepay item gets the Prepay display
            // name and any other item gets AfterPay.
            Type = paymentItem.IsPrepay ? SydafenPaymentType.Prepay.DisplayName() : SydafenPaymentType.AfterPay.DisplayName();
            // Only PaymentStatus.Processed counts as paid by the client. Every other status maps
            // to NotPaid.
            Status = paymentItem.Status == PaymentStatus.Processed ? SydafenPaymentStatus.PaidByClient.DisplayName() : SydafenPaymentStatus.NotPaid.DisplayName();
        }

        public override bool Equals(object obj) => Equals(obj as FxPayment);
        public bool Equals(FxPayment other)
        {
            if (other is null)
                return false;

            // The Id part is null-tolerant: two null Ids are equal, and a null Id against a
            // non-null one is not.
            return (this == null || Id == null ? other?.Id == null : Id.Equals(other.Id)) &&
                PaymentTypeId.Equals(other.PaymentTypeId) &&
                Status.Equals(other.Status) &&
                Type.Equals(other.Type);
        }
    }
}
