/*
 * Availability reply: a list of IsAliveStatus entries plus the inherited correlation id.
 */
using Get.Binaries.IikoTransportDTOs.Requests;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class CheckTerminalsAvailabilityResponse : Response
    {

        [JsonProperty(PropertyName = "isAliveStatus")]
        public List<IsAliveStatus> IsAliveStatus { get; set; }
    }
}
