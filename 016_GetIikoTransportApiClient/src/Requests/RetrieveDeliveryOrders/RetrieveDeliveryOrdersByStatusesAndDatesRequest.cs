/*
 * Builds the JSON body that fetches delivery orders across several organizations from a required
 * start date. The search can be narrowed by end date, statuses, source keys and courier IDs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.RetrieveDeliveryOrders
{
    public class RetrieveDeliveryOrdersByStatusesAndDatesRequest : RequestMultiOrg
    {
        /// <summary>
        /// This is the only filter the constructor requires. Every other filter here is nullable
        /// and drops out of the JSON when null.
        /// </summary>
        [JsonProperty("deliveryDateFrom")]
        public DateTime DeliveryDateFrom;
        [JsonProperty("deliveryDateTo", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DeliveryDateTo;
        [JsonProperty("statuses", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Statuses;
        [JsonProperty("sourceKeys", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> SourceKeys;
        [JsonProperty("courierIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> CourierIds;

        /// <summary>
        /// Example: passing just the organizations and a start date sends deliveryDateFrom as this
        /// class's only key, while also passing statuses adds a statuses array.
        /// </summary>
        public RetrieveDeliveryOrdersByStatusesAndDatesRequest(List<Guid> organizationIds, DateTime deliveryDateFrom,
            DateTime? deliveryDateTo = null, List<string> statuses = null, List<string> sourceKeys = null,
            List<Guid> courierIds = null)
            : base(organizationIds)
        {
            DeliveryDateFrom = deliveryDateFrom;
            DeliveryDateTo = deliveryDateTo;
            Statuses = statuses;
            SourceKeys = sourceKeys;
            CourierIds = courierIds;
        }
    }
}
