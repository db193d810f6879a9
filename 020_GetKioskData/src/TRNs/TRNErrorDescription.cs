/*
 * Carries the correlation id and error text of a JSON error reply; a missing correlationId leaves
 * Guid.Empty.
 */
using Newtonsoft.Json;
using System;

namespace Get.KioskData.TRNs
{
    public class TRNErrorDescription
    {
        [JsonProperty("correlationId")]
        public Guid CorrelationId { get; set; }

        [JsonProperty("errorDescription")]
        public string ErrorDescription { get; set; }
    }
}
