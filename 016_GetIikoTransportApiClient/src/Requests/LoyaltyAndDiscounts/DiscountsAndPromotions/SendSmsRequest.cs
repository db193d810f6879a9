/*
 * Holds a phone number, message text and organization id, serialized as phone, text and
 * organizationId. The constructor copies its three arguments into these properties as given.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.DiscountsAndPromotions
{
	public class SendSmsRequest
	{
		public SendSmsRequest(Guid orgId, string phone, string text)
		{
			OrganizationId = orgId;
			Phone = phone;
			Text = text;
		}

		/// <summary>
		/// Номер телефона
		/// </summary>
		[JsonProperty("phone")]
		public string Phone { get; set; }

		/// <summary>
		/// Текст
		/// </summary>
		[JsonProperty("text")]
		public string Text { get; set; }

		/// <summary>
		/// Идентификатор места выполнения
		/// </summary>
		[JsonProperty("organizationId")]
		public Guid OrganizationId { get; set; }
	}
}
