using Get.IikoTransportApiClient.DTOs.Response.Delivery.DeliveryRestrictions;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.Delivery.DeliveryRestrictions
{
	/// <summary>
	/// Result of checking a street, address or coordinates. IsAllowed is a plain bool, so a missing
	/// key reads as false. Allowed and rejected terminals arrive as two separate lists, and either
	/// may be null.
	/// </summary>
	public class SuitableTerminalsForDeliveryRestrictionsResponse : Response
	{
        /// <summary>
        /// Допустимо ли создавать ограничение с этой улицей / адресом / координатами
        /// </summary>
        [JsonProperty("isAllowed")] 
        public bool IsAllowed;

        /// <summary>
        /// Id улицы на стороне вашего приложения
        /// </summary>
        [JsonProperty("addressExternalId")] 
        public string AddressExternalId;

        /// <summary>
        /// Ближайшая точка от заданных координат
        /// </summary>
        [JsonProperty("location")] 
        public Location Location;

        /// <summary>
        /// Терминалы, в которых настроен приём заказов
        /// </summary>
        [JsonProperty("allowedItems")]
        public List<AllowedItem> AllowedItems;

        /// <summary>
        /// Терминалы, в которых НЕ настроен приём заказов
        /// </summary>
        [JsonProperty("rejectedItems")]
        public List<RejectedItem> RejectedItems;
    }
}
