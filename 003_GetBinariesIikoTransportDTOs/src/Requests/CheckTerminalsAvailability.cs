/*
 * Terminal availability check that sends a single organizationId, the organizationIds list from
 * RequestMultiOrg, and the terminal group ids.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class CheckTerminalsAvailability : RequestMultiOrg
    {

        /// <summary>
        /// organizationIds goes to the base class key and organizationId to a separate key, so the
        /// JSON carries both.
        /// </summary>
        public CheckTerminalsAvailability(Guid organizationId, List<Guid> organizationIds, List<Guid> terminalGroupIds) : base(organizationIds)
        {
            OrganizationId = organizationId;
            TerminalGroupIds = terminalGroupIds;
        }

        [JsonProperty(PropertyName = "organizationId")]
        public Guid OrganizationId { get; set; }

        [JsonProperty(PropertyName = "terminalGroupIds")]
        public List<Guid> TerminalGroupIds { get; set; }
    }
}
