/*
 * Pairs a coupon number with the organization id, serialized as number and organizationId. Both
 * setters are public, so callers can still change either value after construction.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.LoyaltyAndDiscounts.DiscountsAndPromotions
{
    public class CouponRequest
    {
        public CouponRequest(string number, Guid orgId)
        {
            Number = number;
            OrganizationId = orgId;
        }

        /// <summary>
        /// Номер купона
        /// </summary>
        [JsonProperty("number")]
        public string Number { get; set; }

        /// <summary>
        /// Идентификатор места выполнения
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
    }

}
