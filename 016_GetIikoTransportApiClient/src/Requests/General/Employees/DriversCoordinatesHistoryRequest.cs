/*
 * Builds the JSON body for a driver coordinates history query in one organization, with an
 * optional offset in seconds.
 */
using Newtonsoft.Json;
using System;

namespace Get.IikoTransportApiClient.Requests.General.Employees
{
    public class DriversCoordinatesHistoryRequest : RequestSinglOrg
    {
        /// <summary>
        /// Null by default, and left out of the JSON when null.
        /// </summary>
        [JsonProperty("offsetInSeconds", NullValueHandling = NullValueHandling.Ignore)]
        public int? OffsetInSeconds;
        public DriversCoordinatesHistoryRequest(Guid organizationId, int? offsetInSeconds = default) : base(organizationId) {
            OffsetInSeconds = offsetInSeconds;
        }
    }
}
