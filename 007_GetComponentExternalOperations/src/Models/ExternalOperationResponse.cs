/*
 * Holds the outcome of an external operation: either a value or an ExternalOperationException,
 * plus a service type string. The private constructors are reached through Success and Failure,
 * and each fills exactly one of Value and Error. The public parameterless constructor serves JSON
 * deserialization.
 */
using Get.Component.ExternalOperations.Exeptions;
using Newtonsoft.Json;

namespace Get.Component.ExternalOperations.Models
{
    public class ExternalOperationResponse<T>
    {
        [JsonConstructor]
        public ExternalOperationResponse() { }

        private ExternalOperationResponse(T value, string serviceType)
        {
            Value = value;
            Error = null;
            ServiceType = serviceType;
        }
        private ExternalOperationResponse(ExternalOperationException error, string serviceType)
        {
            // A failure carries the type's default value: null for reference types and 0 for int.
            Value = default;
            Error = error;
            ServiceType = serviceType;
        }

        public T Value { get; set; }

        public string ServiceType { get; set; }

        public ExternalOperationException Error { get; set; }
        /// <summary>
        /// Reading IsSuccess gives true exactly when Error is null, so success is derived from
        /// Error rather than stored.
        /// </summary>
        public bool IsSuccess { get => Error is null; set => value = Error is null; }

        public static ExternalOperationResponse<T> Success(T value, string serviceType)
        {
            return new ExternalOperationResponse<T>(value, serviceType);
        }

        public static ExternalOperationResponse<T> Failure(ExternalOperationException error, string serviceType)
        {
            return new ExternalOperationResponse<T>(error, serviceType);
        }

    }
}
