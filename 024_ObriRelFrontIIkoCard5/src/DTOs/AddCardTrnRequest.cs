/*
 * Holds a customer id, card track, card number and organization id for JSON serialization under
 * camel-case keys. The constructor sets all four, and the private setters stop outside code from
 * changing them afterward.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    public class AddCardTrnRequest
    {
        public AddCardTrnRequest(Guid customerId, string cardTrack, string cardNumber, Guid organizationId)
        {
            CustomerId = customerId;
            CardTrack = cardTrack;
            CardNumber = cardNumber;
            OrganizationId = organizationId;
        }

        [JsonProperty("customerId")]
        public Guid CustomerId { get; private set; }
        [JsonProperty("cardTrack")]
        public string CardTrack { get; private set; }
        [JsonProperty("cardNumber")]
        public string CardNumber { get; private set; }
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; private set; }
    }
}
