/*
 * Builds the request body for streets of one city in one organization. It sends the city's Guid
 * and an includeDeleted flag that defaults to false.
 */
using System;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.Requests.Delivery.Addresses
{
    public class StreetsByCityRequest : RequestSinglOrg
    {
        [JsonProperty("cityId")]
        public Guid CityId;
        [JsonProperty("includeDeleted")]
        public bool IncludeDeleted;

        /// <summary>
        /// organizationId goes to the base constructor, and the city id and flag are stored here.
        /// </summary>
        public StreetsByCityRequest(Guid organizationId, Guid cityId, bool includeDeleted = false) : base(organizationId)
        {
            CityId = cityId;
            IncludeDeleted = includeDeleted;
        }
    }
}
