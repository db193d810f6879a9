/*
 * Pairs a product id with its GTIN for water requests; the request builder adds every such product
 * without checking that the GTIN is present.
 */
namespace ObriRel.MarkingExternalOperation.Models.DTOs.MarkingWater
{
    using Newtonsoft.Json;

    public class MarkingWaterProduct 
    {
        public MarkingWaterProduct(string productId, string gtin)
        {
            ProductId = productId;
            Gtin = gtin;
        }

        [JsonProperty("productId")]
        public string ProductId { get; set; }

        [JsonProperty("gtin")]
        public string Gtin { get; set; }
    }
}
