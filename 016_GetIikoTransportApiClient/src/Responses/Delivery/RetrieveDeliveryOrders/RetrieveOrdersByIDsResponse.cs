/*
 * Maps a reply that carries one organization id, kept as a string rather than a Guid, and an
 * orders array of DeliveryOrderInfo items. Missing keys leave the fields null.
 */
using Get.IikoTransportApiClient.DTOs.Response.Delivery.RetrieveDeliveryOrders;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.Delivery.RetrieveDeliveryOrders
{
	public class RetrieveOrdersByIDsResponse : Response
	{
        /// <summary>
        /// Идентификатор организации
        /// </summary>
        [JsonProperty("organizationId")]
        public string OrganizationId;

        /// <summary>
        /// Заказы
        /// </summary>
        [JsonProperty("orders")]
        public List<DeliveryOrderInfo> Orders;
    }
}
