/*
 * Error carrying a JSON-RPC code and optional data. The response copies Code, Message and DataInfo
 * into its error object, and data is omitted when null.
 */
using System;
using System.Text.Json.Serialization;

namespace Get.Component.JsonRpc.Exceptions
{
    [Serializable]
    public class JsonRpcException : Exception
    {
        public JsonRpcException(int code, string message, object data = null) : base(message)
        {
            Code = code;
            DataInfo = data;
        }

        [JsonPropertyName("code")]
        public int Code { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        [JsonPropertyName("data")]
        public object DataInfo { get; set; }
    }
}
