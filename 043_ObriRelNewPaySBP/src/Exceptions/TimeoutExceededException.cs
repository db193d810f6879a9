/*
 * Thrown when CheckState's polling window of QrExpiryTime minutes ends without a Paid status.
 */
namespace ObriRel.NewPaySBP.Exceptions
{
    using System;

    internal class TimeoutExceededException : Exception
    {
        public TimeoutExceededException()
        {
        }

        public TimeoutExceededException(string message)
            : base(message)
        {
        }
    }
}
