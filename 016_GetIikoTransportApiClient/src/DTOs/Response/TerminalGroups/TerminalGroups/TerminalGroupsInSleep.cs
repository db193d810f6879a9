/*
 * Has the same shape as TerminalGroup: an organization id and its terminals, with JSON items
 * mapped to Terminals.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.TerminalGroups.TerminalGroups
{
    public class TerminalGroupsInSleep
    {
        [JsonProperty("organizationId")]
        public Guid OrganizationId;
        [JsonProperty("items")]
        public List<Terminal> Terminals;
    }
}
