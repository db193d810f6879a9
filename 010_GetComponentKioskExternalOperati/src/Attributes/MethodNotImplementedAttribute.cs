/*
 * Marks a method so the operation registration scan logs a warning and skips registering it.
 */
using System;

namespace Get.Component.KioskExternalOperations.Attributes
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public class MethodNotImplementedAttribute : Attribute
    {
        public string Comment { get; }
        
        public MethodNotImplementedAttribute(string comment = null)
        {
            Comment = comment;
        }
    }
}
