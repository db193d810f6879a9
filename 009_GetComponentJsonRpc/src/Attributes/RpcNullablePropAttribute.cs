/*
 * Lets a parameter that is missing from params bind to null instead of failing.
 */
using System;

namespace Get.Component.JsonRpc.Attributes
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class RpcNullablePropAttribute : Attribute
    {
        public RpcNullablePropAttribute()
        {
        }
    }
}
