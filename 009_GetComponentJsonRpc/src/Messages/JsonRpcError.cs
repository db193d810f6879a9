/*
 * JSON-RPC error object with code, message and optional data, built by the response from raw
 * values or from a JsonRpcException.
 */
using System.Text.Json.Serialization;
using Get.Component.JsonRpc.Exceptions;

namespace Get.Component.JsonRpc.Messages
{
    public class JsonRpcError
    {
        public JsonRpcError()
        {
        }

        internal JsonRpcError(int errorCode, string errorMessage, object data)
        {
            Code = errorCode;
            Message = errorMessage;
            Data = data;
        }

        /// <summary>
        /// Keeps the exception's code and DataInfo, so data set by an RPC method reaches the
        /// client.
        /// </summary>
        internal JsonRpcError(JsonRpcException jsonRpcException)
        {
            Code = jsonRpcException.Code;
            Message = jsonRpcException.Message;
            Data = jsonRpcException.DataInfo;
        }

        internal JsonRpcError(string errorMessage, int code, object data)
        {
            Code = code;
            Message = errorMessage;
            Data = data;
        }

        [JsonPropertyName("code")]
        public int Code { get; set; }

        [JsonPropertyName("message")]
        public string Message { get; set; }

        /// <summary>
        /// Data is left out of the JSON when null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("data")]
        public object Data { get; set; }
    }
}
