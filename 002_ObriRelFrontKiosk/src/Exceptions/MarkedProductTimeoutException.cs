/*
 * Declares a distinct exception type whose only data is the caller-supplied message.
 */
using System;

namespace ObriRel.Front.Kiosk.Exceptions
{
    public class MarkedProductTimeoutException : Exception
    {
        public MarkedProductTimeoutException(string message) : base(message) { }
    }
}
