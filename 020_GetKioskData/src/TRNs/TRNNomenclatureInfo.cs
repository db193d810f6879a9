/*
 * Reads a nomenclature list from JSON, where each element of the groups array becomes one
 * NomenclatureGroup with id, name, deletion flag and SEO text.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.KioskData.TRNs
{
    public class TRNNomenclatureInfo
    {
        [JsonProperty("groups")]
        public List<NomenclatureGroup> Groups { get; set; }
    }

    public class NomenclatureGroup
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("seoDescription")]
        public string SeoDescription { get; set; }
    }
}
