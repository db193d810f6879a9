/*
 * Names POS order ids to initialize for one organization and terminal group.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class InitOrdersByPosOrderIdRequest : RequestSinglOrg
    {
        [JsonProperty(PropertyName = "terminalGroupId")]
        public Guid TerminalGroupId { get; set; }

        /// <summary>
        /// The C# name OrderIds differs from the JSON key posOrderIds. The list is stored by
        /// reference.
        /// </summary>
        [JsonProperty(PropertyName = "posOrderIds")]
        public List<Guid> OrderIds { get; set; }

        public InitOrdersByPosOrderIdRequest(Guid organizationId, Guid terminalGroupId, List<Guid> orderIds) : base(organizationId)
        {
            TerminalGroupId = terminalGroupId;
            OrderIds = orderIds;
        }

    }
}
