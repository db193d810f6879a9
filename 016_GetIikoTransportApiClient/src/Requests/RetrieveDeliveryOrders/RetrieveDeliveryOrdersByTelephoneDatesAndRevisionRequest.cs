/*
 * Builds the JSON body that fetches delivery orders across several organizations by phone, date
 * range, revision and source keys, with a row limit.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.RetrieveDeliveryOrders
{
    public class RetrieveDeliveryOrdersByTelephoneDatesAndRevisionRequest : RequestMultiOrg
    {
        /// <summary>
        /// Phone is the only member here without a null-ignoring attribute. A null phone follows
        /// the serializer's null settings, while every other null member is left out.
        /// </summary>
        [JsonProperty("phone")]
        public string Phone;
        [JsonProperty("deliveryDateFrom", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DeliveryDateFrom;
        [JsonProperty("deliveryDateTo", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DeliveryDateTo;
        [JsonProperty("startRevision", NullValueHandling = NullValueHandling.Ignore)]
        public long? StartRevision;
        [JsonProperty("sourceKeys", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> SourceKeys;
        [JsonProperty("rowsCount", NullValueHandling = NullValueHandling.Ignore)]
        public int? RowsCount;

        /// <summary>
        /// Every argument except the organization list is optional. An instance built from
        /// organizations alone sends no filter of its own apart from the phone entry.
        /// </summary>
        public RetrieveDeliveryOrdersByTelephoneDatesAndRevisionRequest(List<Guid> organizationIds, string phone = null, DateTime? deliveryDateFrom = null, DateTime? deliveryDateTo = null, long? startRevision = null, List<string> sourceKeys = null, int? rowsCount = null)
            : base(organizationIds)
        {
            RowsCount = rowsCount;
            DeliveryDateFrom = deliveryDateFrom;
            DeliveryDateTo = deliveryDateTo;
            StartRevision = startRevision;
            SourceKeys = sourceKeys;
            Phone = phone;
        }

    }
}
