/*
 * JSON shapes for the waiter check-in endpoint: a request with the scanned value, and a response
 * with a message and the bound client.
 */
using Newtonsoft.Json;

namespace SymeVo.QualityMark.WaiterApi.Models
{
    public class CheckinResponse
    {
        /// <summary>
        /// Omitted from the JSON when null.
        /// </summary>
        [JsonProperty("WaiterMessage", NullValueHandling = NullValueHandling.Ignore)]
        public string WaiterMessage { get; set; }

        /// <summary>
        /// Filled by the controller only after a successful check-in, with Id and Name; Comment is
        /// not set there.
        /// </summary>
        [JsonProperty("Client")]
        public Client Client { get; set; }
    }

    public class CheckInRequest
    {
        [JsonProperty("Value")]
        public string Value { get; set; }

        [JsonProperty("WaiterPin")]
        public string WaiterPin { get; set; }
    }

    public class Client
    {
        [JsonProperty("Id")]
        public System.Guid Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Comment")]
        public string Comment { get; set; }
    }
}
