/*
 * JSON data for a bouquet. BouquetInfo carries its id, name, price, article, tax category, barcode
 * and a list of BouquetItem components, each with a product id, name and amount. TestHandler
 * builds these to save in FlowerShopDb and to print.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SymeVo.RalreRex.DTOs
{
    internal class BouquetItem
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }
    }

    internal class BouquetInfo
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("items")]
        public List<BouquetItem> Items { get; set; }

        [JsonProperty("price")]
        public decimal Price { get; set; }

        [JsonProperty("assemblyChartCreated")]
        public bool AssemblyChartCreated { get; set; }

        [JsonProperty("article")]
        public string Article { get; set; }

        /// <summary>
        /// Getter-only, so every bouquet serializes with type DISH.
        /// </summary>
        [JsonProperty("type")]
        public string Type => "DISH";

        [JsonProperty("taxCategory")]
        public Guid TaxCategory { get; set; }

        [JsonProperty("barcode")]
        public string Barcode { get; set; }
    }
}
