/*
 * Describes one payment for JSON: it is either built empty or built from an IPaymentItem, copying
 * the item's id, sum and payment kind.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Payments;

namespace ObriRel.SyveTor.DTOs
{
	/// <summary>
	/// DTO оплат в заказе
	/// </summary>
	/// <seealso cref="Resto.Front.Api.Data.Payments.IPaymentItem" />
	internal class PaymentDTO
	{
		internal PaymentDTO() { }

		internal PaymentDTO(IPaymentItem payment)
		{
			TransactionId = payment.Id;
			Amount = payment.Sum;
			// The kind is sent as the enum member's name, not as its numeric value.
			Type = payment.Type.Kind.ToString();
		}

		[JsonProperty("amount")]
		public decimal Amount { get; set; }

		[JsonProperty("transactionId")]
		public object TransactionId { get; set; }

		/// <summary>
		/// Тип оплаты.
		/// </summary>
		[JsonProperty("type")]
		public string Type { get; set; }
	}
}
