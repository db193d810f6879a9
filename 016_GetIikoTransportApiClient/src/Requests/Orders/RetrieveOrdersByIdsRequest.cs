using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.Orders
{
    public class RetrieveOrdersByIdsRequest : RequestMultiOrg
    {
        /// <summary>
        /// Every filter is optional, and any filter left null is omitted from the JSON, so only the
        /// supplied filters reach the server. Organization ids are always sent. Order ids or POS
        /// order ids select the orders. External data keys only limit which externalData fields
        /// come back.
        /// </summary>
        public RetrieveOrdersByIdsRequest(List<Guid> organizationIds,
            List<string> sourceKeys = null, 
            List<Guid> orderIds = null,
            List<Guid> posOrderIds = null,
            List<string> returnExternalDataKeys = null) : base(organizationIds)
        {
            SourceKeys = sourceKeys;
            OrderIds = orderIds;
            PosOrderIds = posOrderIds;
            ReturnExternalDataKeys = returnExternalDataKeys;
        }

        /// <summary>
        /// Ключи источников данных
        /// </summary>
        [JsonProperty("sourceKeys", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> SourceKeys;

        /// <summary>
        /// Идентификаторы заказов в системе доставки
        /// </summary>
        [JsonProperty("orderIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> OrderIds;

        /// <summary>
        /// Идентификаторы заказов в POS системе
        /// </summary>
        [JsonProperty("posOrderIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<Guid> PosOrderIds;

        /// <summary>
        /// Ключи полей в externalData, которые нужно вернуть в ответе
        /// </summary>
        [JsonProperty("returnExternalDataKeys", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> ReturnExternalDataKeys;
    }
}
