/*
 * Describes one component line of an assembly chart as JSON for Newtonsoft, with lower-camel
 * property names. Only SortWeight, ProductId and the three main amounts can be set. Every other
 * property is getter-only and yields a fixed value (null, zero or a new StoreSpecification), so
 * each serialized item carries the same defaults. CreateAssemblyChartRequest carries a list of
 * these as its items.
 */
using System;
using Newtonsoft.Json;

namespace SymeVo.RalreRex.DTOs
{
    internal class AssemblyChartItem
    {
        public AssemblyChartItem() { }

        /// <summary>
        /// Copies amountIn into all three amounts, so amountIn 2 serializes as amountIn,
        /// amountMiddle and amountOut each equal to 2.
        /// </summary>
        public AssemblyChartItem(double sortWeight, Guid productId, decimal amountIn)
        {
            SortWeight = sortWeight;
            ProductId = productId;
            AmountIn = amountIn;
            AmountMiddle = amountIn;
            AmountOut = amountIn;
        }

        [JsonProperty("sortWeight")]
        public double SortWeight { get; set; }

        [JsonProperty("productId")]
        public Guid ProductId { get; set; }

        [JsonProperty("productSizeSpecification")]
        public Guid? ProductSizeSpecification => null;

        [JsonProperty("storeSpecification")]
        public StoreSpecification StoreSpecification => new();

        [JsonProperty("amountIn")]
        public decimal AmountIn { get; set; }

        [JsonProperty("amountMiddle")]
        public decimal AmountMiddle { get; set; }

        [JsonProperty("amountOut")]
        public decimal AmountOut { get; set; }

        [JsonProperty("amountIn1")]
        public decimal AmountIn1 => decimal.Zero;

        [JsonProperty("amountOut1")]
        public decimal AmountOut1 => decimal.Zero;

        [JsonProperty("amountIn2")]
        public decimal AmountIn2 => decimal.Zero;

        [JsonProperty("amountOut2")]
        public decimal AmountOut2 => decimal.Zero;

        [JsonProperty("amountIn3")]
        public decimal AmountIn3 => decimal.Zero;

        [JsonProperty("amountOut3")]
        public decimal AmountOut3 => decimal.Zero;

        [JsonProperty("packageTypeId")]
        public Guid? PackageTypeId => null;
    }
}
