/*
 * Pairs a media file's id with its kind, serialized as "id" and "type". The enum is written and
 * read by name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Get.KioskData.DTOs.Media
{
    /// <summary>
    /// Ссылка на медиафайл: id и тип
    /// </summary>
    public class MediaContent
    {
        public MediaContent(Guid contentId, MediaType contentType)
        {
            ContentId = contentId;
            ContentType = contentType;
        }

        public MediaContent()
        {
        }

        [JsonProperty("id")]
        public Guid ContentId { get; set; }

        [JsonProperty("type")]
        public MediaType ContentType { get; set; }
    }

    /// <summary>
    /// StringEnumConverter writes "Image" or "Video" rather than 0 or 1.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum MediaType
    {
        Image,
        Video
    }
}
