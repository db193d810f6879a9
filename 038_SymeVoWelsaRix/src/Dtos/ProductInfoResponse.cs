/*
 * Describes one product entry received for a stock update. Each property names its JSON key for
 * both Newtonsoft.Json and System.Text.Json.
 */
using System;
using Newtonsoft.Json;
using PropertyNameAttribute = System.Text.Json.Serialization.JsonPropertyNameAttribute;

namespace SymeVo.WelsaRix.Dtos
{
    public class ProductInfoResponse
    {
        [JsonProperty("product_id")]
        [PropertyName("product_id")]
        public Guid ProductId { get; set; }

        [JsonProperty("size_id")]
        [PropertyName("size_id")]
        public string SizeId { get; set; }

        [JsonProperty("price")]
        [PropertyName("price")]
        public decimal? Price { get; set; }

        /// <summary>
        /// Newtonsoft.Json reads this property from "name", while System.Text.Json uses "product".
        /// </summary>
        [JsonProperty("name")]
        [PropertyName("product")]
        public string Name { get; set; }
    }
}
