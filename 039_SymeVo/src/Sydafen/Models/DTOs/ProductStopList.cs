/*
 * Declares the JSON stop list: a "products" array of entries, each with a product Guid, a
 * sale-allowed flag and a remaining amount.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SymeVo.Sydafen.Models.DTOs
{
    public class StopList
    {
        [JsonProperty("products")]
        public List<StopListProduct> ProductsStopList;

        public StopList()
        {
            // The list is created up front, so a new StopList starts empty instead of null and
            // callers can add entries directly.
            ProductsStopList = new List<StopListProduct>();
        }
    }

    public class StopListProduct
    {
        [JsonProperty("id")]
        public Guid ProductId { get; set; }

        [JsonProperty("allowedForSale")]
        public bool AllowedForSale { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }

}
