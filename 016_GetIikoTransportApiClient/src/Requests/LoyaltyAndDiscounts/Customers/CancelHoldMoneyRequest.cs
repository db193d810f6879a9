/*
 * Request body holding the organization id, through the RequestSinglOrg base, and a transaction
 * id, serialized as organizationId and transactionId.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.Customers
{
	public class CancelHoldMoneyRequest : RequestSinglOrg
	{
		public CancelHoldMoneyRequest(Guid organizationId, Guid transactionId) : base(organizationId)
		{
			TransactionId = transactionId;
		}

		/// <summary>
		/// Транзакция
		/// </summary>
		[JsonProperty("transactionId")]
		public Guid TransactionId;
	}
}
