/*
 * Raised by SendClosedOrder when an HTTP 200 reply is not accepted.
 */
using System;

namespace ObriRel.SyveTor.Exceptions
{
    public class SyveTorException : Exception
    {
        public SyveTorException(string message) : base(message)
        { }
    }
}
