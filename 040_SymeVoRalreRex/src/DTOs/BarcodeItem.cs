/*
 * Holds one product barcode for JSON, with a container id that may be null.
 */
using System;
using Newtonsoft.Json;

namespace SymeVo.RalreRex.DTOs
{
    public class BarcodeItem
    {
        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        [JsonProperty("containerId")]
        public Guid? ContainerId { get; set; }
    }
}
