/*
 * Describes a possible discount: a count kept as a string, the discount itself, and the products
 * it covers, each referenced only by ids.
 */
using Get.Component.KioskExternalOperations.Models.Loyalty.Responses;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObriRel.MindBox.DTOs
{
    public class PossibleDiscounts
    {
        [JsonProperty("discountsCount")]
        public string DiscountsCount { get; set; }

        [JsonProperty("discount")]
        public Discount Discount { get; set; }

        [JsonProperty("products")]
        public List<EntityIdContainer> Products { get; set; }
    }
}
