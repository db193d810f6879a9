/*
 * Defines the JSON shapes of an assembly chart listing. AssemblyChartsList carries lists of
 * assembly charts and prepared charts, plus a list of deleted ids for each kind. Ids and product
 * ids are kept as strings here rather than Guid, so the values pass through without Guid parsing.
 * On the two deleted-id lists, NullValueHandling.Ignore leaves a null list out of serialized
 * output and leaves the property untouched when the JSON value is null.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SymeVo.RalreRex.DTOs
{
    #region -- Prepared Chart --

    /// <summary>
    /// One line of a prepared chart, with a single amount where AssemblyItem uses amountIn.
    /// </summary>
    public class PreparedItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("sortWeight")]
        public double SortWeight { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("productSizeSpecification")]
        public string ProductSizeSpecification { get; set; }

        /// <summary>
        /// Marked nullable, so a missing store specification is an expected state.
        /// </summary>
        [JsonProperty("storeSpecification")]
        public string? StoreSpecification { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }

    public class PreparedChart
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("assembledProductId")]
        public string AssembledProductId { get; set; }

        /// <summary>
        /// Nullable, so a chart with no end date deserializes to null rather than
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("dateTo")]
        public DateTime? DateTo { get; set; }

        [JsonProperty("productSizeAssemblyStrategy")]
        public string ProductSizeAssemblyStrategy { get; set; }

        [JsonProperty("items")]
        public List<PreparedItem> Items { get; set; }
    }

    #endregion

    #region -- Assembly Chart --

    /// <summary>
    /// A full assembly chart; unlike PreparedChart it also carries the write-off strategy and an
    /// output comment.
    /// </summary>
    public class AssemblyChart
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("assembledProductId")]
        public string AssembledProductId { get; set; }

        [JsonProperty("productWriteoffStrategy")]
        public string ProductWriteoffStrategy { get; set; }

        [JsonProperty("productSizeAssemblyStrategy")]
        public string ProductSizeAssemblyStrategy { get; set; }

        [JsonProperty("items")]
        public List<AssemblyItem> Items { get; set; }

        [JsonProperty("dateTo")]
        public DateTime? DateTo { get; set; }

        [JsonProperty("outputComment")]
        public string OutputComment { get; set; }
    }

    public class AssemblyItem
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("productSizeSpecification")]
        public string ProductSizeSpecification { get; set; }

        [JsonProperty("amountIn")]
        public decimal AmountIn { get; set; }
    }

    public class AssemblyChartsList
    {
        [JsonProperty("assemblyCharts")]
        public List<AssemblyChart> AssemblyCharts { get; set; }

        [JsonProperty("preparedCharts")]
        public List<PreparedChart> PreparedCharts { get; set; }

        [JsonProperty("deletedAssemblyChartIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> DeletedAssemblyChartIds { get; set; }

        [JsonProperty("deletedPreparedChartIds", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> DeletedPreparedChartIds { get; set; }
    }

    #endregion
}
