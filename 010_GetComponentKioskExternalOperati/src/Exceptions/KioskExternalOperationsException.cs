/*
 * Component-level exception that adds no members and passes every constructor straight to
 * ExternalOperationException, with or without a numeric code.
 */
using System;
using Get.Component.ExternalOperations.Exeptions;
using Newtonsoft.Json;

namespace Get.Component.KioskExternalOperations.Exceptions
{
    internal class KioskExternalOperationsException : ExternalOperationException
    {
        /// <summary>
        /// Marked so Json.NET uses the parameterless constructor when deserializing this exception.
        /// </summary>
        [JsonConstructor]
        public KioskExternalOperationsException() { }
        public KioskExternalOperationsException(string message) : base(message) { }
        public KioskExternalOperationsException(Exception exception) : base(exception) { }
        public KioskExternalOperationsException(short code, string message) : base(code, message) { }
        public KioskExternalOperationsException(short code, Exception exception) : base(code, exception) { }
    }
}
