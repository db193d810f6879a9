using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests
{
    public class RequestSinglOrgAndTerminal
    {
        /// <summary>
        /// The terminal group id may be null. Derived requests that take a non-null Guid pass it
        /// here through implicit conversion.
        /// </summary>
        public RequestSinglOrgAndTerminal(Guid organizationId, Guid? terminalGroupId)
        {
            OrganizationId = organizationId;
            TerminalGroupId = terminalGroupId;
        }

        /// <summary>
        /// Идентификатор организации - источника данных
        /// </summary>
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }

        [JsonProperty("terminalGroupId", NullValueHandling = NullValueHandling.Ignore)] // Почему то возвращается null и сервак начинает брюзжать.
        public Guid? TerminalGroupId { get; set; }
    }
}
