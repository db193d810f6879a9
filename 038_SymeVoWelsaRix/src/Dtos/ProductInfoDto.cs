/*
 * Describes one product price entry as JSON, with snake_case field names set by attributes; the
 * size id is kept as a string, unlike the Guid product id.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.WelsaRix.DTOs
{
    public class ProductInfoDto
    {
        [JsonProperty("product_id")]
        public Guid ProductId { get; set; }

        [JsonProperty("size_id")]
        public string SizeId { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }

        [JsonProperty("override_image_url")]
        public string OverrideImageUrl { get; set; }

        public ProductInfoDto() {}
    }
}
