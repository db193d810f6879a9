/*
 * Builds the JSON body for a delivery driver query over several organizations, carrying the role
 * names to check as rolesToCheck strings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Get.IikoTransportApiClient.Requests.General.Employees
{
    public class EmployeesDeliveryDriversAndChecksPassedRoleRequest : RequestMultiOrg
    {
        [JsonProperty("rolesToCheck")]
        public List<string> RolesToCheck;
        public EmployeesDeliveryDriversAndChecksPassedRoleRequest(List<Guid> organizationIds, List<string> rolesToCheck) : base(organizationIds) {
            RolesToCheck = rolesToCheck;
        }
    }
}
