/*
 * Maps one terminal: its ids, its name, its time zone as raw text and an optional list of external
 * key/value data.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Get.IikoTransportApiClient.DTOs.Response.TerminalGroups.TerminalGroups
{
    public class Terminal
    {
        [JsonProperty("id")]
        public Guid Id;
        [JsonProperty("organizationId")]
        public Guid OrganizationId;
        [JsonProperty("name")]
        public string Name;
        [JsonProperty("timeZone")]
        public string TimeZone;
        /// <summary>
        /// ExternalData stays null when the key is absent or null, not an empty list.
        /// </summary>
        [JsonProperty("externalData", NullValueHandling = NullValueHandling.Ignore)]
        public List<ExternalData> ExternalData;
    }
}
