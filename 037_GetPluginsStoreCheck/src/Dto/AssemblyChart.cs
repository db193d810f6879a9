using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Plugins.StoreCheck.Dto
{
    /// <summary>The back office's assembly charts of one product (resto/api/v2/assemblyCharts/getTree).</summary>
    public class AssemblyChartsList
    {
        [JsonProperty("assemblyCharts")]
        public List<AssemblyChart> AssemblyCharts { get; set; } = new List<AssemblyChart>();
    }

    /// <summary>An assembly chart: the assembled product and its ingredients; a null DateTo never expires.</summary>
    public class AssemblyChart
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("assembledProductId")]
        public string AssembledProductId { get; set; }

        [JsonProperty("dateTo")]
        public DateTime? DateTo { get; set; }

        [JsonProperty("items")]
        public List<AssemblyItem> Items { get; set; } = new List<AssemblyItem>();
    }

    /// <summary>A chart line.</summary>
    public class AssemblyItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("amountIn")]
        public decimal AmountIn { get; set; }
    }
}
