// Stand-in for the front program's plugin API (see README): exceptions the SBP payment plugins
// (032, 034, 043, also 044) throw or catch, written from their callers.
using System;

namespace Resto.Front.Api.Exceptions
{
    /// <summary>Thrown by a payment processor to fail the payment action the front asked for.</summary>
    [Serializable]
    public class PaymentActionFailedException : ApiException
    {
        public PaymentActionFailedException() : base("The payment action failed.") { }
        public PaymentActionFailedException(string message) : base(message) { Details = message; }
        public PaymentActionFailedException(string message, bool canRetry) : base(message) { CanRetry = canRetry; }
        protected PaymentActionFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        public bool CanRetry { get; }
        public PaymentActionFailedExceptionReason Reason { get; }
        public string Details { get; }
    }

    public enum PaymentActionFailedExceptionReason { Unknown }

    /// <summary>The entity is being used (edited) elsewhere.</summary>
    [Serializable]
    public class EntityUsingException : ApiException
    {
        public EntityUsingException(string message) : base(message) { }
        protected EntityUsingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
