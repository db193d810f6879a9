/*
 * Reads extra combo details from a JSON string through GetAdditionalInfo. Each property takes the
 * JSON key named in its attribute, and keys missing from the text leave defaults such as
 * Guid.Empty, 0 or false.
 */
using Newtonsoft.Json;
using System;

namespace Get.KioskData
{
    public class ComboProductAdditionalInfo
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("mainGroupId")]
        public string MainGroupId { get; set; }

        [JsonProperty("mainProductId")]
        public string MainProductId { get; set; }

        [JsonProperty("sourceActionId")]
        public Guid SourceActionId { get; set; }

        [JsonProperty("priceModification")]
        public decimal PriceModification { get; set; }

        [JsonProperty("priceModificationType")]
        public int PriceModificationType { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        public static ComboProductAdditionalInfo GetAdditionalInfo(string metaInfo)
        {
            // Null or empty input returns null instead of an object, and malformed JSON makes
            // Newtonsoft throw.
            if (!string.IsNullOrEmpty(metaInfo))
            {
                return JsonConvert.DeserializeObject<ComboProductAdditionalInfo>(metaInfo);
            }

            return null;
        }
    }
}
