/*
 * Holds a menu item's media: an optional default image id plus separate content for the menu and
 * the card. The parameterless constructor lets Json.NET create it before filling the properties.
 */
using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs.Media
{
    /// <summary>
    /// Медиа-контент элемента меню
    /// </summary>
    public class Media
    {
        public Media(Guid? defaultImage, MediaContent menu, MediaContent card = null)
        {
            DefaultImage = defaultImage;
            Menu = menu;
            Card = card;
        }

        public Media()
        {
        }

        /// <summary>
        /// NullValueHandling.Ignore leaves a null property out of the written JSON instead of
        /// writing null.
        /// </summary>
        [JsonProperty("defaultImage", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? DefaultImage { get; set; }

        [JsonProperty("menu", NullValueHandling = NullValueHandling.Ignore)]
        public MediaContent Menu { get; set; }

        [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
        public MediaContent Card { get; set; }
    }
}
