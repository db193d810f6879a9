using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.Orders
{
    public class RetrieveOrdersByTablesRequest : RequestMultiOrg
    {
        /// <summary>
        /// Organization ids and table ids are always sent, while source keys and both date bounds
        /// are omitted when null. Statuses is not a constructor parameter, so it stays null and is
        /// omitted unless set after construction.
        /// </summary>
        public RetrieveOrdersByTablesRequest(List<Guid> organizationIds, List<Guid> tableIds,
            List<string> sourceKeys = null,
            DateTime? dateFrom = null,
            DateTime? dateTo = null) : base(organizationIds)
        {
            SourceKeys = sourceKeys;
            TableIds = tableIds;
            DateFrom = dateFrom;
            DateTo = dateTo;
        }
        /// <summary>
        /// Ключи источников данных
        /// </summary>
        [JsonProperty("sourceKeys", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> SourceKeys;

        /// <summary>
        /// Id столов
        /// </summary>
        [JsonProperty("tableIds")]
        public List<Guid> TableIds;

        /// <summary>
        /// Статусы, заказов. Процессинг - все заказы, не являющиеся закрытыми и удаленными.
        /// </summary>
        [JsonProperty("statuses", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Statuses;

        /// <summary>
        /// Дата, от
        /// </summary>
        [JsonProperty("dateFrom", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DateFrom;

        /// <summary>
        /// Дата, до
        /// </summary>
        [JsonProperty("dateTo", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DateTo;
    }
}
