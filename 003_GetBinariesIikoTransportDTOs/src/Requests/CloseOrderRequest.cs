/*
 * Request to close an order in one organization, with ChequeAdditionalInfo supplying the receipt
 * details. There is no null-skipping here, so a null chequeAdditionalInfo is written as JSON null.
 */
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class CloseOrderRequest : RequestSinglOrg
    {
        public CloseOrderRequest(Guid organizationId, Guid orderId, ChequeAdditionalInfo chequeAdditionalInfo) : base(organizationId)
        {
            ChequeAdditionalInfo = chequeAdditionalInfo;
            OrderId = orderId;
        }

        [JsonProperty(PropertyName = "chequeAdditionalInfo")]
        public ChequeAdditionalInfo ChequeAdditionalInfo { get; set; }

        [JsonProperty(PropertyName = "orderId")]
        public Guid OrderId { get; set; }
    }
}
