/*
 * JSON-RPC request envelope, serialized when sending and deserialized when receiving.
 */
using System;
using System.Text.Json.Serialization;

namespace Get.Component.JsonRpc.Messages
{
    internal class JsonRpcRequest
    {
        public JsonRpcRequest()
        {
        }

        internal JsonRpcRequest(string method, object pars, Guid id)
        {
            Method = method;
            Params = pars;
            Id = id;
        }

        internal JsonRpcRequest(string method, Guid id)
        {
            Method = method;
            Id = id;
        }

        /// <summary>
        /// Fixed to "2.0". It has no setter, so it is skipped when a request is read and any
        /// incoming version is accepted.
        /// </summary>
        [JsonPropertyName("jsonrpc")]
        public string JsonRpc => "2.0";

        [JsonPropertyName("method")]
        public string Method { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("params")]
        public object Params { get; set; }

        /// <summary>
        /// Ids are GUIDs, so a request whose id is a number or a non-GUID string fails to
        /// deserialize.
        /// </summary>
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
    }
}
