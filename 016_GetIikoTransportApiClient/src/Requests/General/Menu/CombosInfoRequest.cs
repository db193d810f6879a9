/*
 * Builds the JSON body for a combo info query in one organization. extraData defaults to true when
 * the caller leaves it out.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.General.Menu
{
    public class CombosInfoRequest : RequestSinglOrg
    {

        [JsonProperty("extraData")]
        public bool ExtraData { get; set; }
        public CombosInfoRequest(Guid organizationId, bool extraData = true) : base(organizationId)
        {
            ExtraData = extraData;
        }
    }
}
