/*
 * Builds the JSON body for a delivery order search across several organizations and, optionally,
 * terminal groups, both passed to the base constructor. It adds fourteen optional filters covering
 * dates, statuses, a problem flag, service type, search text, two timeouts, sorting, a row count,
 * source keys and two lists of order IDs. Each one carries a null-ignoring attribute, so only the
 * filters given a value appear in the JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.RetrieveDeliveryOrders
{
    public class RetrieveDeliveryOrdersByTextAndAdditionalFiltersRequest : RequestMultiOrgAndTerminal
    {
        [JsonProperty("deliveryDateFrom", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DeliveryDateFrom;
        [JsonProperty("deliveryDateTo", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DeliveryDateTo;
        [JsonProperty("statuses", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Statuses;
        /// <summary>
        /// Nullable, so leaving the flag out is different from sending false.
        /// </summary>
        [JsonProperty("hasProblem", NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasProblem;               
        [JsonProperty("orderServiceType", NullValueHandling = NullValueHandling.Ignore)]
        public string OrderServiceType;  
        [JsonProperty("searchText", NullValueHandling = NullValueHandling.Ignore)]
        public string SearchText;  
        [JsonProperty("timeToCookingErrorTimeout", NullValueHandling = NullValueHandling.Ignore)]
        public int? TimeToCookingErrorTimeout;
        [JsonProperty("cookingTimeout", NullValueHandling = NullValueHandling.Ignore)]
        public int? CookingTimeout;
        /// <summary>
        /// Sort property and direction are free strings passed through unchecked, and either can be
        /// sent without the other.
        /// </summary>
        [JsonProperty("sortProperty", NullValueHandling = NullValueHandling.Ignore)]
        public string SortProperty;
        [JsonProperty("sortDirection", NullValueHandling = NullValueHandling.Ignore)]
        public string SortDirection;
        [JsonProperty("rowsCount", NullValueHandling = NullValueHandling.Ignore)]
        public int? RowsCount;
        [JsonProperty("sourceKeys", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> SourceKeys;
        /// <summary>
        /// Both order ID lists are optional and independent, so they may be sent together.
        /// </summary>
        [JsonProperty("orderIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> OrderIds;
        [JsonProperty("posOrderIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> PosOrderIds;

        /// <summary>
        /// Example: built with organizations, searchText "pizza" and rowsCount 20, the JSON gains
        /// only searchText and rowsCount from this class, and the other twelve filters stay absent.
        /// </summary>
        public RetrieveDeliveryOrdersByTextAndAdditionalFiltersRequest(List<Guid> organizationIds, List<Guid> terminalGroupIds = null,
            DateTime? deliveryDateFrom = null, DateTime? deliveryDateTo = null, List<string> statuses = null, bool? hasProblem = null, string orderServiceType = null, string searchText = null,
            int? timeToCookingErrorTimeout = null, int? cookingTimeout = null, string sortProperty = null, string sortDirection = null,
            int? rowsCount = null, List<string> sourceKeys = null, List<Guid> orderIds = null, List<Guid> posOrderIds = null)
            : base(organizationIds, terminalGroupIds)
        {
            DeliveryDateFrom = deliveryDateFrom;
            DeliveryDateTo = deliveryDateTo;
            Statuses = statuses;
            HasProblem = hasProblem;
            OrderServiceType = orderServiceType;
            SearchText = searchText;
            TimeToCookingErrorTimeout = timeToCookingErrorTimeout;
            CookingTimeout = cookingTimeout;
            SortProperty = sortProperty;
            SortDirection = sortDirection;
            RowsCount = rowsCount;
            SourceKeys = sourceKeys;
            OrderIds = orderIds;
            PosOrderIds = posOrderIds;
        }
    }
}
