/*
 * Raised when a required parameter is missing from params. The handler answers with its code and
 * message.
 */
using System;
using System.Text.Json.Serialization;

namespace Get.Component.JsonRpc.Exceptions
{
    [Serializable]
    public class JsonRpcNullPropException : Exception
    {
        public JsonRpcNullPropException(int code, string message) : base(message)
        {
            Code = code;
        }

        [JsonPropertyName("code")]
        public int Code { get; set; }
    }
}
