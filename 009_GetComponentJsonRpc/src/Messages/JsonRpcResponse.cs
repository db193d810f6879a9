/*
 * JSON-RPC response envelope. Each constructor sets either Result or Error, and null members are
 * omitted, so a success with a null result carries neither.
 */
using System;
using System.Text.Json.Serialization;
using Get.Component.JsonRpc.Exceptions;

namespace Get.Component.JsonRpc.Messages
{
    internal class JsonRpcResponse
    {
        public JsonRpcResponse()
        {
        }

        internal JsonRpcResponse(object result, Guid id)
        {
            Result = result;
            Id = id;
        }

        internal JsonRpcResponse(int errorCode, string errorMessage, Guid id, object data = null)
        {
            Error = new JsonRpcError(errorCode, errorMessage, data);
            Id = id;
        }

        internal JsonRpcResponse(JsonRpcException exception, Guid id)
        {
            Error = new JsonRpcError(exception);
            Id = id;
        }

        /// <summary>
        /// Takes the message from only one level of InnerException, unlike the handler's recursive
        /// GetExceptionMessage.
        /// </summary>
        internal JsonRpcResponse(Exception exception, Guid id, int code, object data)
        {
            Error = new JsonRpcError(
                exception.InnerException != null ? exception.InnerException.Message : exception.Message, code, data);
            Id = id;
        }

        internal JsonRpcResponse(string errorMessage, Guid id, int code, object data)
        {
            Error = new JsonRpcError(errorMessage, code, data);
            Id = id;
        }

        [JsonPropertyName("jsonrpc")]
        public string JsonRpc => "2.0";

        /// <summary>
        /// When read back through GetResponseInfo, Result arrives as a JsonElement because the
        /// property is typed object.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("result")]
        public object Result { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("error")]
        public JsonRpcError Error { get; set; }

        [JsonPropertyName("id")]
        public Guid Id { get; set; }
    }
}
