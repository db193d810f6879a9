/*
 * Minimal reply that carries a status and messages.
 */
using System.Collections.Generic;
using Get.Component.KioskExternalOperations.Models.Common.DTOs;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Models.Common.Responses
{
    public class StatusResponse : IMessagesResponse
    {
        private const string SuccessStatus = "OK";

        [JsonProperty("status")]
        public string Status
        {
            // Always "OK": the setter discards incoming values, so a deserialized status is lost
            // and every serialized status reads OK.
            get => SuccessStatus;
            set { }
        }

        [JsonProperty("messages")]
        public List<Message> Messages { get; set; } = new List<Message>();

        public StatusResponse()
        {
        }
    }
}
