/*
 * Media references for an item: an optional default image id and optional menu content. Either one
 * is left out of the JSON when null. The menu key is capitalised as Menu.
 */
using System;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Loyalty.Media;

public class Media
{
    public Media(Guid? defaultImage, MediaContent menu)
    {
        DefaultImage = defaultImage;
        Menu = menu;
    }

    public Media()
    {
    }

    [JsonProperty("defaultImage", NullValueHandling = NullValueHandling.Ignore)]
    public Guid? DefaultImage { get; set; }

    [JsonProperty("Menu", NullValueHandling = NullValueHandling.Ignore)]
    public MediaContent Menu { get; set; }
}
