using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers
{
	/// <summary>
	/// Links a card to an existing customer. Private setters fix every value at construction. All
	/// four fields are always written, nulls included.
	/// </summary>
	internal class AddCardRequest
	{
        public AddCardRequest(Guid customerId, string cardTrack, string cardNumber, Guid organizationId)
		{
			CustomerId = customerId;
			CardTrack = cardTrack;
			CardNumber = cardNumber;
			OrganizationId = organizationId;
        }

		/// <summary>
		/// Идентификатор клиента в системе Доставки
		/// </summary>
		[JsonProperty("customerId")]
		public Guid CustomerId { get; private set; }

		/// <summary>
		/// Номер магнитной карты
		/// </summary>
		[JsonProperty("cardTrack")]
		public string CardTrack { get; private set; }

		/// <summary>
		/// Бонусный счет
		/// </summary>
		[JsonProperty("cardNumber")]
		public string CardNumber { get; private set; }

        /// <summary>
        /// Идентификатор места выполнения
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; private set; }
    }
}
