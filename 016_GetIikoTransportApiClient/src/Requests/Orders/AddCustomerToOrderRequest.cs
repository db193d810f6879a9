/*
 * Request body for one order of one organization, whose ids come from the RequestSinglOrgAndOrder
 * base, plus a customer object.
 */
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.Orders
{
	internal class AddCustomerToOrderRequest : RequestSinglOrgAndOrder
	{
		/// <summary>
		/// Клиент
		/// </summary>
		[JsonProperty("customer")]
		public Customer Customer;

		public AddCustomerToOrderRequest(Guid organizationId, Guid orderId, Guid customerId, string type) : base(organizationId, orderId)
		{
			// Fills only Id and Type from the arguments, so every other Customer member keeps its
			// default value.
			Customer = new Customer
			{
				Id = customerId,

				Type = type
			};
		}
	}
}
