/*
 * Customer lookup request. The identifier is routed into the property that matches the type
 * string, and the type is also sent.
 */
using System;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
	[JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
	public class CustomerInfoRequest : RequestSinglOrg
	{
		[JsonProperty(PropertyName = "phone")]
		public string Phone { get; set; }

		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }

		[JsonProperty(PropertyName = "cardTrack")]
		public string CardTrack { get; set; }

		[JsonProperty(PropertyName = "cardNumber")]
		public string CardNumber { get; set; }

		[JsonProperty(PropertyName = "email")]
		public string Email { get; set; }

		[JsonProperty(PropertyName = "type")]
		public string Type { get; set; }

		public CustomerInfoRequest(Guid organizationId, string type, string identifier) : base(organizationId)
		{
			// For example, type "cardNumber" with "123" sets only CardNumber, so the JSON holds
			// organizationId, cardNumber and type. Matching is case-sensitive, and an unknown type
			// sets no identifier but is still sent.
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

			Type = type;
		}

	}
}
