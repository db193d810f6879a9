/*
 * Pairs a menu and a card media URL, each read from JSON.
 */
using Newtonsoft.Json;

namespace Get.KioskData
{
    public class MediaInfo
    {
        [JsonProperty("menuMediaUrl")]
        public string MenuMediaUrl { get; set; }

        [JsonProperty("cardMediaUrl")]
        public string CardMediaUrl { get; set; }
    }
}
