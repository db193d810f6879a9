/*
 * JSON shape of a tax category: id, deleted flag, code, name and VAT percent, read as a double.
 */
using Newtonsoft.Json;
using System;

namespace SymeVo.RalreRex.DTOs
{
    internal class TaxCategoryDto
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("vatPercent")]
        public double VatPercent { get; set; }
    }
}
