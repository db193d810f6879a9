/*
 * Order creation response: the order number, a production flag and untyped additional info.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.KioskData.DTOs
{
    public class CreateOrderResponse
    {
        public int Number { get; set; }

        [JsonProperty("requiresProduction", Required = Required.Default)]
        public bool RequiresProduction { get; set; }
        /// <summary>
        /// This list starts empty rather than null.
        /// </summary>
        public System.Collections.Generic.List<object> AdditionalInfo { get; set; } = new List<object>();
    }
}
