/*
 * Status reply with a state string and an exception object whose only mapped field is its message.
 * It does not inherit Response.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class StatusResponse
    {

        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }

        [JsonProperty(PropertyName = "exception")]
        public ExceptionStatus Exception { get; set; }
    }
    public class ExceptionStatus
    {
        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
    }
}
