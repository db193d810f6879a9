using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Media
{
    /// <summary>
    /// Тип медиаданных
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MediaType
    {
        /// <summary>
        /// Изображение
        /// </summary>
        Image,

        /// <summary>
        /// Видео
        /// </summary>
        Video
    }
}
