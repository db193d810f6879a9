/*
 * Maps a reply holding maxRevision as a 64-bit number and orders grouped per organization. A
 * missing maxRevision stays 0, while a missing ordersByOrganizations stays null.
 */
using Get.IikoTransportApiClient.DTOs.Response.Delivery.RetrieveDeliveryOrders;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.RetrieveDeliveryOrders
{
    public class RetrieveOrdersResponse : Response
    {
        /// <summary>
        /// Последняя ревизия в базе
        /// </summary>
        [JsonProperty("maxRevision")]
        public long MaxRevision;

        /// <summary>
        /// Заказы
        /// </summary>
        [JsonProperty("ordersByOrganizations")]
        public List<OrdersByOrganization> OrdersByOrganizations;
    }
}
