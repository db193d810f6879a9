/*
 * Registry entry: the method, its parameters, and the key of its shared instance.
 */
using System.Reflection;

namespace Get.Component.JsonRpc.Handler
{
    internal class RegisteredMethod
    {
        internal string InstanceClassName { get; set; }

        internal MethodInfo MethodInfo { get; set; }

        internal ParameterInfo[] Parameters { get; set; }
    }
}
