/*
 * Attaches a customer to an existing order in one organization. RequestSinglOrg supplies the
 * organization id, and the customer is packed into a CustomerInfo built from the id and phone.
 */
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class AddCustomerToOrderRequest : RequestSinglOrg
    {
        public AddCustomerToOrderRequest(Guid organizationId, Guid orderId, Guid customerId, string phone) 
            : base(organizationId)
        {
            OrderId = orderId;
            Customer = new CustomerInfo(customerId, phone);
        }

        [JsonProperty(PropertyName = "orderId")]
        public Guid OrderId { get; set; }

        [JsonProperty(PropertyName = "customer")]
        public CustomerInfo Customer { get; set; }
    }
}
