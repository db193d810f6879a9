/*
 * Builds the request that assigns a courier, given as an employee Guid, to a delivery order.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.CreateAndUpdate
{
    public class UpdateDeliveryOrderCourierRequest : RequestSinglOrgAndOrder
    {
        [JsonProperty("employeeId")]
        public Guid EmployeeId;

        public UpdateDeliveryOrderCourierRequest(Guid organizationId, Guid orderId, Guid employeeId) : base(organizationId, orderId)
        {
            EmployeeId = employeeId;
        }
    }
}
