/*
 * Order-creation request for one organization and terminal group. The optional timeout argument
 * decides whether a createOrderSettings object is sent.
 */
using System;
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class CreateOrderRequest : RequestSinglOrg
    {
        public CreateOrderRequest(Guid organizationId, Guid terminalGroupId, Order order, int? creatitonTimeOutv = default(int?)) : base(organizationId)
        {
            TerminalGroupId = terminalGroupId;
            Order = order;

            // With a value such as 30, the settings get TransportToFrontTimeout = 30. With no
            // value the property stays null and, lacking null-skipping, is written as JSON null.
            if (creatitonTimeOutv.HasValue)
            {
                CreateOrderSettings = new CreateOrderSettings()
                {
                    TransportToFrontTimeout = creatitonTimeOutv
                };
            }
            else
            {
                CreateOrderSettings = null;
            }

        }

        [JsonProperty(PropertyName = "terminalGroupId")]
        public Guid TerminalGroupId { get; set; }

        [JsonProperty(PropertyName = "order")]
        public Order Order { get; set; }

        [JsonProperty(PropertyName = "createOrderSettings")]
        public CreateOrderSettings CreateOrderSettings { get; set; }

    }
}
