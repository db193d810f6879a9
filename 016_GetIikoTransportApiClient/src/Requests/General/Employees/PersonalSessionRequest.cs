/*
 * Builds the JSON body for a personal session request. The organization and terminal group go to
 * the base constructor, and the employee ID is added.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.General.Employees
{
    public class PersonalSessionRequest : RequestSinglOrgAndTerminal
    {
        [JsonProperty("employeeId")]
        public Guid EmployeeId;
        /// <summary>
        /// RoleId defaults to null and is then left out of the JSON.
        /// </summary>
        [JsonProperty("roleId", NullValueHandling = NullValueHandling.Ignore)]
        public Guid? RoleId;

        public PersonalSessionRequest(Guid organizationId, Guid terminalGroupId, Guid empoyeeId, Guid? roleId = default) : base(organizationId, terminalGroupId)
        {
            EmployeeId = empoyeeId;
            RoleId = roleId;
        }
    }
}
