/*
 * Attaches an external operation name to an interface method, as each processor interface method
 * here carries one.
 */
using System;

namespace Get.Component.KioskExternalOperations.Attributes
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class OperationAttribute : Attribute
    {
        public string OperationName { get; }
        public OperationAttribute(string operationName) => OperationName = operationName;
    }

}
