/*
 * Wraps operation parameters with a correlation identifier; the parameterless constructor lets the
 * JSON reader rebuild the object.
 */
using Newtonsoft.Json;
using System;

namespace Get.Component.ExternalOperations.Models
{
    public class ExternalOperationRequest<T>
    {
        [JsonConstructor]
        public ExternalOperationRequest() { }

        /// <summary>
        /// Generates a fresh random Guid as the correlation identifier.
        /// </summary>
        public ExternalOperationRequest(T requestParams) : this(Guid.NewGuid(), requestParams) { }

        public ExternalOperationRequest(Guid correlationId, T requestParams)
        {
            CorrelationId = correlationId;
            Params = requestParams;
        }

        [JsonProperty]
        public T Params { get; set; }
        /// <summary>
        /// JsonProperty lets the deserializer fill this value despite the private setter.
        /// </summary>
        [JsonProperty]
        public Guid CorrelationId { get; private set; }
    }
}
