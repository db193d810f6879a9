/*
 * Liveness entry for one terminal group: whether it is alive, plus the terminal group and
 * organization ids. CheckTerminalsAvailabilityResponse holds a list of these.
 */
using System;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public  class IsAliveStatus
    {
        [JsonProperty(PropertyName = "isAlive")]
        public bool IsAlive { get; set; }

        [JsonProperty(PropertyName = "terminalGroupId")]
        public Guid TerminalGroupId { get; set; }

        [JsonProperty(PropertyName = "organizationId")]
        public Guid OrganizationId { get; set; }
    }
}
