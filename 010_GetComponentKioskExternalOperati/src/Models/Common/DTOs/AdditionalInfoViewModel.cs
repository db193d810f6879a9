/*
 * Display block for an operation: typed data with a header and a footer, written under PascalCase
 * JSON names, unlike the camelCase DTOs beside it.
 */
using Get.Component.KioskExternalOperations.Enums;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.DTOs
{
    public class AdditionalInfoViewModel
    {
        [JsonProperty("Operation")]
        public string Operation { get; set; }
        
        [JsonProperty("Type")]
        public AdditionalInfoType Type { get; set; }
        
        [JsonProperty("DataType")]
        public AdditionalInfoDataType DataType { get; set; }
        
        [JsonProperty("Data")]
        public string Data { get; set; }
        
        [JsonProperty("Header")]
        public string Header { get; set; }
        
        [JsonProperty("Footer")]
        public string Footer { get; set; }
        
        /// <summary>
        /// Ignore leaves the field out when Timer is null, the default for a string.
        /// </summary>
        [JsonProperty("Timer", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Timer { get; set; }
    }
}
