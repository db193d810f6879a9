/*
 * Thrown during handler construction when two methods map to one RPC name. ClassesNames holds the
 * class registered first and the new method's declaring type.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Get.Component.JsonRpc.Exceptions
{
    [Serializable]
    public class DuplicatedRpcMethodException : Exception
    {
        public DuplicatedRpcMethodException(string message, string methodName, List<string> classesNames) : base(message)
        {
            MethodName = methodName;
            ClassesNames = classesNames;
        }

        [JsonPropertyName("methodName")]
        public string MethodName { get; set; }

        [JsonPropertyName("classesNames")]
        public List<string> ClassesNames { get; set; }
    }
}
