/*
 * Reports whether one terminal group answers. Each status carries the group's id and its
 * organization's id as Guids, and both must parse as Guids or reading fails.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.TerminalGroups.IsAliveTerminal
{
    public class IsAliveStatus
    {
        [JsonProperty("isAlive")]
        public bool IsAlive { get; set; }
        [JsonProperty("terminalGroupId")]
        public Guid TerminalGroupId { get; set; }
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
    }
}
