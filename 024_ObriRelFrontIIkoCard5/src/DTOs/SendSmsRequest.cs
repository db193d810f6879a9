/*
 * Internal JSON body carrying a phone number, message text and organization id, all set by the
 * constructor and still publicly settable afterward.
 */
using Newtonsoft.Json;
using System;

namespace ObriRel.Front.IIkoCard5.DTOs
{
    internal class SendSmsRequest
    {
        public SendSmsRequest(Guid orgId, string phone, string text)
        {
            OrganizationId = orgId;
            Phone = phone;
            Text = text;
        }

        [JsonProperty("phone")]
        public string Phone { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
        [JsonProperty("organizationId")]
        public Guid OrganizationId { get; set; }
    }
}
