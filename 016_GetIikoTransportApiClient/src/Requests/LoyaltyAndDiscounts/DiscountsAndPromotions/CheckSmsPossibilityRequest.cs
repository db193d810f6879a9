/*
 * Carries only the organization id, serialized as organizationId. It is set once in the
 * constructor and cannot be changed afterwards because its setter is private.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.DiscountsAndPromotions
{
	public class CheckSmsPossibilityRequest
	{
        public CheckSmsPossibilityRequest(Guid organizationId)
        {
            OrganizationId = organizationId;
        }

        /// <summary>
        /// Идентификатор места выполнения
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; private set; }
	}
}
