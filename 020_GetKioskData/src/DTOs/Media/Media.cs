using System;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs.Media
{
    /// <summary>
    /// Медиа-контент элемента меню
    /// </summary>
    public class Media
    {
        [JsonProperty("defaultImage", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? DefaultImage { get; set; }
    }
}
