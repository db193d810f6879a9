/*
 * Pairs a list of display blocks with an optional list of kiosk gifts.
 */
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Loyalty.DTOs;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.DTOs
{
    public class GiftsInfo
    {
        [JsonProperty("additionalInfo")]
        public List<AdditionalInfoViewModel> AdditionalInfo { get; set; }
        
        /// <summary>
        /// A null Gifts list is left out of the JSON entirely, while a null additionalInfo is
        /// written as null.
        /// </summary>
        [JsonProperty("gifts", NullValueHandling = NullValueHandling.Ignore)]
        public List<KioskGift> Gifts { get; set; }
    }
}
