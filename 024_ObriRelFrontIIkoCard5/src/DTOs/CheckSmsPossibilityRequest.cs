/*
 * The request carries only an organization id fixed at construction. The response has public
 * setters so JSON deserialization can fill its status and available SMS count.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class CheckSmsPossibilityRequest
    {
        public CheckSmsPossibilityRequest(Guid organizationId)
        {
            OrganizationId = organizationId;
        }

        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; private set; }
    }

    public class CheckSmsPossibilityResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }
        [JsonProperty("availableSmsCount")]
        public int AvailableSmsCount { get; set; }
    }
}
