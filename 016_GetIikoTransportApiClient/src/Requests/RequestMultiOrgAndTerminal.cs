/*
 * Carries lists of organization ids and terminal group ids, serialized as organizationIds and
 * terminalGroupIds.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests
{
    public class RequestMultiOrgAndTerminal
    {
        /// <summary>
        /// Both lists are stored as given. Neither property ignores nulls, so a null argument
        /// reaches the serializer as null.
        /// </summary>
        public RequestMultiOrgAndTerminal(List<Guid> organizationIds, List<Guid> terminalGroupIds)
        {
            OrganizationIds = organizationIds;
            TerminalGroupIds = terminalGroupIds;
        }
        /// <summary>
        /// Идентификаторы организаций
        /// </summary>
        [JsonProperty("organizationIds")]
        public List<Guid> OrganizationIds { get; set; }

        /// <summary>
        /// Идентификаторы групп терминалов
        /// </summary>
        [JsonProperty("terminalGroupIds")]
        public List<Guid> TerminalGroupIds { get; set; }
    }
}
