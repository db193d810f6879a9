/*
 * Request to cancel a money hold. It adds an organization id to the Transaction base, whose
 * constructor receives the optional transaction id. HoldMoneyRequest builds on this class.
 */
using System;
using Get.Binaries.IikoTransportDTOs.DTOs;
using Newtonsoft.Json;

namespace Get.Binaries.IikoTransportDTOs.Requests
{
    public class CancelHoldMoneyRequest : Transaction
    {
        [JsonProperty(PropertyName = "organizationId")]
        public Guid OrganizationId { get; set; }

        public CancelHoldMoneyRequest()
        {
        }

        public CancelHoldMoneyRequest(Guid organizationId, Guid? transactionId = null) : base(transactionId)
        {
            OrganizationId = organizationId;
        }
    }
}
