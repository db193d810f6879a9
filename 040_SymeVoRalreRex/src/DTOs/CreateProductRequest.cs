/*
 * JSON body for creating a product, with the wire names set by attributes. Type and
 * DefaultIncludedInMenu are getter-only, so every request sends "DISH" and true. Name, parent,
 * unit, price, place type, tax category and barcodes come from the caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SymeVo.RalreRex.DTOs
{
    internal class CreateProductRequest
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("parent")]
        public Guid Parent { get; set; }

        [JsonProperty("mainUnit")]
        public Guid MainUnit { get; set; }

        [JsonProperty("defaultSalePrice")]
        public decimal DefaultSalePrice { get; set; }

        [JsonProperty("placeType")]
        public Guid PlaceType { get; set; }

        [JsonProperty("defaultIncludedInMenu")]
        public bool DefaultIncludedInMenu => true;

        [JsonProperty("type")]
        public string Type => "DISH";

        [JsonProperty("taxCategory")]
        public Guid TaxCategory { get; set; }

        [JsonProperty("barcodes")]
        public List<BarcodeItem> Barcodes { get; set; }
    }
}
