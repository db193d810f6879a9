/*
 * Request body for one order of one organization, whose ids come from the RequestSinglOrgAndOrder
 * base, with optional cheque details.
 */
using Get.IikoTransportApiClient.DTOs.Request.Generals;
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.Orders
{
	internal class CloseOrderRequest : RequestSinglOrgAndOrder 
	{
		/// <summary>
		/// Допустимая информация по чеку.
		/// </summary>
		[JsonProperty("chequeAdditionalInfo", NullValueHandling = NullValueHandling.Ignore)]
		public ChequeAdditionalInfo ChequeAdditionalInfo;

		/// <summary>
		/// The cheque info defaults to null, and its field ignores nulls, so a call with only the
		/// two ids sends no chequeAdditionalInfo key.
		/// </summary>
		public CloseOrderRequest(Guid organizationId, Guid orderId,
			ChequeAdditionalInfo chequeAdditionalInfo = null) : base(organizationId, orderId)
		{
			ChequeAdditionalInfo = chequeAdditionalInfo;
		}
	}
}
