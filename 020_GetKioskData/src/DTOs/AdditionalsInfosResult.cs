/*
 * Two response shapes share the JSON name additionalInfo: AdditionalsInfosResult holds a list of
 * entries plus gifts, and AdditionalInfosResult holds a single entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.DTOs
{
    /// <summary>
    /// объект ответа с дополнительной информацией
    /// </summary>
    public class AdditionalsInfosResult
    {
        [JsonProperty("additionalInfo", Required = Required.Default)]
        public List<AdditionalInfoResult> AdditionalInfo { get; set; }
        
        /// <summary>
        /// Gifts is left out of the JSON when null, while additionalInfo is written even when null.
        /// </summary>
        [JsonProperty("gifts", NullValueHandling = NullValueHandling.Ignore)]
        public List<GiftItem> Gifts { get; set; }
    }
    
    public class AdditionalInfosResult
    {
        [JsonProperty("additionalInfo", Required = Required.Default)]
        public AdditionalInfoResult AdditionalInfo { get; set; }
    }
}
