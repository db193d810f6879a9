/*
 * Groups the terminals of one organization. The JSON key items is mapped to the Terminals field.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.TerminalGroups.TerminalGroups
{
    public class TerminalGroup
    {
        [JsonProperty("organizationId")]
        public Guid OrganizationId;
        [JsonProperty("items")]
        public List<Terminal> Terminals;
    }
}
