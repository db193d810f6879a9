/*
 * Maps the deliveryRestrictions array of the reply onto a list of DeliveryRestriction objects. If
 * the key is absent, the field stays null.
 */
using Get.IikoTransportApiClient.DTOs.Response.Delivery.DeliveryRestrictions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.Delivery.DeliveryRestrictions
{
	public class RetrieveDeliveryRestrictionsResponse : Response
	{
        /// <summary>
        /// Список ограничений
        /// </summary>
        [JsonProperty("deliveryRestrictions")]
        public List<DeliveryRestriction> DeliveryRestrictions;
    }
}
