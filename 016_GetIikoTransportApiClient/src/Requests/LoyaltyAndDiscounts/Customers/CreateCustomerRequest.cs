using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers
{
	public class CreateCustomerRequest
	{
		/// <summary>
		/// Only organization, name, phone and card number are set here; assign the other members
		/// after construction. Unset strings are sent as JSON null because no null handling is
		/// configured. Sex and ConsentStatus fall back to their zero enum value, and
		/// ShouldReceivePromoActionsInfo falls back to false. All three are always sent. Birthday
		/// must follow the "YYYY-MM-DD" text form, for example "1990-05-17".
		/// </summary>
		public CreateCustomerRequest(Guid organizationId, string name, string phone, string cardNumber)
		{
			Phone = phone;

			Name = name;

			OrganizationId = organizationId;

			CardNumber = cardNumber;
		}

		/// <summary>
		/// Идентификатор в версии 6
		/// </summary>
		[JsonProperty("id")]
		public string Id { get; set; }

		/// <summary>
		/// Телефон
		/// </summary>
		[JsonProperty("phone")]
		public string Phone { get; set; }

		/// <summary>
		/// Номер магнитной карты
		/// </summary>
		[JsonProperty("cardTrack")]
		public string CardTrack { get; set; }

		/// <summary>
		/// Бонусный счет
		/// </summary>
		[JsonProperty("cardNumber")]
		public string CardNumber { get; set; }

		/// <summary>
		/// Имя
		/// </summary>
		[JsonProperty("name")]
		public string Name { get; set; }

		/// <summary>
		/// имя в середине
		/// </summary>
		[JsonProperty("middleName")]
		public string MiddleName { get; set; }

		/// <summary>
		/// Фамилия
		/// </summary>
		[JsonProperty("surName")]
		public string SurName { get; set; }

		/// <summary>
		/// День рождения в формате "YYYY-MM-DD"
		/// </summary>
		[JsonProperty("birthday")]
		public string Birthday { get; set; }

		/// <summary>
		/// Email
		/// </summary>
		[JsonProperty("email")]
		public string Email { get; set; }

		/// <summary>
		/// Пол.
		/// </summary>
		[JsonProperty("sex")]
		public Sex Sex { get; set; }

		/// <summary>
		/// Согласие на обработку персональных данных
		/// </summary>
		[JsonProperty("consentStatus")]
		public ConsentStatus ConsentStatus { get; set; }

		/// <summary>
		/// Согласие на получение уведомлений
		/// </summary>
		[JsonProperty("shouldReceivePromoActionsInfo")]
		public bool ShouldReceivePromoActionsInfo { get; set; }

		/// <summary>
		/// Идентификатор пригласившего клиента
		/// </summary>
		[JsonProperty("referrerId")]
		public string ReferrerId { get; set; }

		/// <summary>
		/// Пользовательские данные
		/// </summary>
		[JsonProperty("userData")]
		public string UserData { get; set; }

        /// <summary>
        /// Идентификатор места выполнения
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
    }
}
