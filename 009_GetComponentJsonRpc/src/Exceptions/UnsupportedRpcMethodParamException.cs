/*
 * Thrown during registration for a parameter of type Dictionary<TKey, object>. It records the
 * parameter, the method's CLR name rather than its RPC name, and the declaring class.
 */
using System;
using System.Text.Json.Serialization;

namespace Get.Component.JsonRpc.Exceptions
{
    [Serializable]
    public class UnsupportedRpcMethodParamException : Exception
    {
        public UnsupportedRpcMethodParamException(string message, string parameterName, string methodName, string className) : base(message)
        {
            ParameterName = parameterName;
            MethodName = methodName;
            ClassName = className;
        }

        [JsonPropertyName("parameterName")]
        public string ParameterName { get; set; }

        [JsonPropertyName("methodName")]
        public string MethodName { get; set; }

        [JsonPropertyName("className")]
        public string ClassName { get; set; }
    }
}
