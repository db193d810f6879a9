/*
 * Turns a Resto payment item into the payment record serialized to JSON. Both ids become strings,
 * the prepay flag picks a payment-type display name, and the payment status picks a paid or
 * not-paid display name. Value equality compares all four fields.
 */
namespace SymeVo.Sydafen.DTOs
{
    using System;
    using Newtonsoft.Json;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;

    using SymeVo.Sydafen.Enums;
    using SymeVo.Sydafen.Extensions;

    public class SydafenPayment : IEquatable<SydafenPayment>
    {
        /// <summary>
        /// Идентификатор платежа в системе Resto
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Идентификатор типа оплаты
        /// </summary>
        [JsonProperty("paymentTypeId")]
        public string PaymentTypeId { get; set; }

        /// <summary>
        /// Тип → Предоплата / Оплата при получении
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Статус оплаты → Не оплачен / Оплачен
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        public SydafenPayment()
        {
        }

        public SydafenPayment(IPaymentItem paymentItem)
        {
            Id = paymentItem.Id.ToString();
            PaymentTypeId = paymentItem.Type.Id.ToString();
            // IsPrepay true gives the Prepay display name; false gives the AfterPay display name.
            Type = paymentItem.IsPrepay ? SydafenPaymentType.Prepay.DisplayName() : SydafenPaymentType.AfterPay.DisplayName();
            // Only PaymentStatus.Processed counts as paid by the client; every other status maps
            // to the NotPaid display name.
            Status = paymentItem.Status == PaymentStatus.Processed ? SydafenPaymentStatus.PaidByClient.DisplayName() : SydafenPaymentStatus.NotPaid.DisplayName();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SydafenPayment);
        }

        public bool Equals(SydafenPayment other)
        {
            if (other == null)
            {
                return false;
            }

            // A null Id matches only another null Id. PaymentTypeId, Status and Type must be
            // non-null on this instance, because their Equals is called directly.
            return (Id == null ? other?.Id == null : Id.Equals(other.Id)) &&
                   PaymentTypeId.Equals(other.PaymentTypeId) &&
                   Status.Equals(other.Status) &&
                   Type.Equals(other.Type);
        }
    }
}
