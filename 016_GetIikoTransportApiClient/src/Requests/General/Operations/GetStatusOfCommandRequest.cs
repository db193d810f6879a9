/*
 * Builds the JSON body that asks for the status of a command, identified by its correlation ID, in
 * one organization.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Operations
{
    public class GetStatusOfCommandRequest : RequestSinglOrg
    {
        [JsonProperty("correlationId")]
        public Guid CorrelationId;

        public GetStatusOfCommandRequest(Guid organizationId, Guid correlationId) : base(organizationId)
        {
            CorrelationId = correlationId;
        }
    }
}
