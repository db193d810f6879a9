/*
 * Language settings JSON: LanguageForDeserialization wraps a Language under the key language.
 * Language holds a default string and LanguageModel entries, each with id, locale, display name,
 * order, a mirroring flag and media.
 */
using System.Collections.Generic;
using Get.KioskData.DTOs.Media;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class LanguageForDeserialization
    {
        [JsonProperty("language")]
        public Language Language { get; set; }
    }
    public class  Language
    {
        [JsonProperty("default")]
        public string Default { get; set; }
        [JsonProperty("languages")]
        public List<LanguageModel> Languages { get; set; } 
        
    }

    public class LanguageModel
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        
        [JsonProperty("locale")]
        public string Locale { get; set; }
        
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
        [JsonProperty("order")]
        public int Order { get; set; }
        [JsonProperty("layoutMirroring")]
        public bool LayoutMirroring { get; set; }

        /// <summary>
        /// Media starts as a new instance, so it is non-null unless the JSON sets it to null.
        /// </summary>
        [JsonProperty("media")]
        public Media.Media Media { get; set; } = new Media.Media();
    }
}
