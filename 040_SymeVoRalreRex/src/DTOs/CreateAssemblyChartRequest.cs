/*
 * Request body for creating an assembly chart. Only the assembled product id and the item list
 * come from the caller. Every other property is a getter that returns a fixed value, so each
 * request asks for the ASSEMBLE write-off strategy, the COMMON size strategy, an assembled amount
 * of one and empty text fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace SymeVo.RalreRex.DTOs
{
    internal class CreateAssemblyChartRequest
    {
        public CreateAssemblyChartRequest() { }

        public CreateAssemblyChartRequest(Guid assembledProductId, List<AssemblyChartItem> assemblyChartItems)
        {
            AssembledProductId = assembledProductId;
            // ToList copies the list, so later changes to the caller's list do not reach the
            // request; a null argument throws.
            Items = assemblyChartItems.ToList();
        }

        [JsonProperty("assembledProductId")]
        public Guid AssembledProductId { get; set; }

        /// <summary>
        /// Read from the local clock on each access, so the start date is the day the request is
        /// serialized.
        /// </summary>
        [JsonProperty("dateFrom")]
        public string DateFrom => $"{DateTime.Now:yyyy-MM-dd}";

        [JsonProperty("dateTo")]
        public string DateTo => null;

        [JsonProperty("assembledAmount")]
        public decimal AssembledAmount => decimal.One;

        [JsonProperty("productWriteoffStrategy")]
        public string ProductWriteoffStrategy => "ASSEMBLE";

        [JsonProperty("effectiveDirectWriteoffStoreSpecification")]
        public List<Guid> EffectiveDirectWriteoffStoreSpecification => null;

        [JsonProperty("productSizeAssemblyStrategy")]
        public string ProductSizeAssemblyStrategy => "COMMON";

        [JsonProperty("items")]
        public List<AssemblyChartItem> Items { get; set; }

        [JsonProperty("technologyDescription")]
        public string TechnologyDescription => string.Empty;

        [JsonProperty("description")]
        public string Description => string.Empty;

        [JsonProperty("appearance")]
        public string Appearance => string.Empty;

        [JsonProperty("organoleptic")]
        public string Organoleptic => string.Empty;

        [JsonProperty("outputComment")]
        public string OutputComment => string.Empty;
    }
}
