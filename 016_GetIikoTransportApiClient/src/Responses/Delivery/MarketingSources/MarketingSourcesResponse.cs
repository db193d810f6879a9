using Get.IikoTransportApiClient.DTOs.Response.Delivery.MarketingSources;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Responses.Delivery.MarketingSources
{
    /// <summary>
    /// Получить список источников информации
    /// </summary>
    public class MarketingSourcesResponse : Response
    {
        /// <summary>
        /// Источники
        /// </summary>
        [JsonProperty("marketingSources")]
        public List<MarketingSource> MarketingSources;
    }
}
