/*
 * One media item, identified by a Guid and a MediaType, serialized under the keys id and type.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Media;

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
