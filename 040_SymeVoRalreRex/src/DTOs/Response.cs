/*
 * Product record returned by the create and delete replies, and the base of UpdateProductRequest.
 * It carries the product's identity, price, type, unit, parent, place type, flags, tax category
 * and barcodes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SymeVo.RalreRex.DTOs
{
    public class Response
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("num")]
        public string Num { get; set; }

        [JsonProperty("defaultSalePrice")]
        public decimal DefaultSalePrice { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("mainUnit")]
        public Guid MainUnit { get; set; }

        [JsonProperty("parent")]
        public Guid Parent { get; set; }

        [JsonProperty("placeType")]
        public Guid PlaceType { get; set; }

        [JsonProperty("defaultIncludedInMenu")]
        public bool DefaultIncludedInMenu { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }
        
        /// <summary>
        /// Guid cannot be null, so this property is always written. A JSON null here is skipped on
        /// read, which leaves Guid.Empty instead of raising an error.
        /// </summary>
        [JsonProperty("taxCategory", NullValueHandling = NullValueHandling.Ignore)]
        public Guid TaxCategory { get; set; }

        
        /// <summary>
        /// Left out of the JSON when null, and a JSON null is skipped on read.
        /// </summary>
        [JsonProperty("barcodes", NullValueHandling = NullValueHandling.Ignore)]
        public List<BarcodeItem> Barcodes { get; set; }
    }
}
