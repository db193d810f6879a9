/*
 * Builds the JSON body that asks for one employee, by id, within one organization.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.General.Employees
{
    public class EmployeeInfoRequest : RequestSinglOrg
    {
        [JsonProperty("id")]
        public Guid Id;
        public EmployeeInfoRequest(Guid organizationId, Guid id) : base(organizationId)
        {
            Id = id;
        }
    }

}
