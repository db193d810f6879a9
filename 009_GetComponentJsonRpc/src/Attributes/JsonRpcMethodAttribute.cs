/*
 * Marks a method for RPC registration. With the default empty name, the handler registers the
 * method under its own CLR name.
 */
using System;

namespace Get.Component.JsonRpc.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JsonRpcMethodAttribute : Attribute
    {
        private readonly string jsonMethodName;

        public JsonRpcMethodAttribute(string jsonMethodName = "")
        {
            this.jsonMethodName = jsonMethodName;
        }

        public string JsonMethodName
        {
            get { return jsonMethodName; }
        }
    }
}
