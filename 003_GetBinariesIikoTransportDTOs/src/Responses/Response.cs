/*
 * Base reply carrying correlationId; several typed responses derive from it.
 */
using Newtonsoft.Json;
using System;

namespace Get.Binaries.IikoTransportDTOs.Responses
{
    public class Response
    {
        [JsonProperty(PropertyName = "correlationId")]
        public Guid CorrelationId { get; set; }
    }
}
