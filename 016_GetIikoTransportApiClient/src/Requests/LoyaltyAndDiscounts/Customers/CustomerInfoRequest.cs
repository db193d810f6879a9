using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers
{
	/// <summary>
	/// Nulls are ignored for the whole class. Only type, organization and the single identifier
	/// field chosen by the constructor reach the server.
	/// </summary>
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class CustomerInfoRequest : RequestSinglOrg
	{
		/// <summary>
		/// Телефон
		/// </summary>
		[JsonProperty("phone")]
		public string Phone { get; set; }

		/// <summary>
		/// Идентификатор в iiko
		/// </summary>
		[JsonProperty("id")]
		public string Id { get; set; }

		/// <summary>
		/// Номер магнитной карты
		/// </summary>
		[JsonProperty("cardTrack")]
		public string CardTrack { get; set; }

		/// <summary>
		/// Номер пластиковой карты
		/// </summary>
		[JsonProperty("cardNumber")]
		public string CardNumber { get; set; }

		/// <summary>
		/// Email
		/// </summary>
		[JsonProperty("email")]
		public string Email { get; set; }

		/// <summary>
		/// Тип идентификатора, по которому происходит запрос информации о клиенте.
		/// Если type = phone, то в теле запроса должно быть поле phone.
		/// Если type = id, то в теле запроса должно быть поле id.
		/// Если type = cardTrack, то в теле запроса должно быть поле cardTrack.
		/// Если type = cardNumber, то в теле запроса должно быть поле cardNumber.
		/// Если type = email, то в теле запроса должно быть поле email.
		/// </summary>
		[JsonProperty("type")]
		public string Type { get; set; }

		public CustomerInfoRequest(Guid organizationId, string type, string identifier) : base(organizationId)
		{
			// The match on type is case-sensitive. An unrecognized type sets no identifier field
			// but is still sent as type, so the body then carries no matching value.
			switch (type)
			{
				case "phone":
					Phone = identifier;
					break;

				case "id":
					Id = identifier;
					break;

				case "email":
					Email = identifier;
					break;

				case "cardNumber":
					CardNumber = identifier;
					break;

				case "cardTrack":
					CardTrack = identifier;
					break;
			}

			// Assigned after the switch so that type is sent whichever branch ran.
			Type = type;
		}

	}
}
