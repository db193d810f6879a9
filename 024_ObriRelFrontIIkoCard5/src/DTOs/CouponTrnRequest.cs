/*
 * Internal JSON body pairing a coupon number with an organization id; both properties stay
 * publicly settable after the constructor fills them.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    internal class CouponTrnRequest
    {
        public CouponTrnRequest(string number, Guid orgId)
        {
            Number = number;
            OrganizationId = orgId;
        }

        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
    }
}
