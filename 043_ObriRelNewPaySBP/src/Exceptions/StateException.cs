/*
 * Thrown by CheckState for an unhandled payment status; CheckState never retries after it.
 */
using System;

namespace ObriRel.NewPaySBP.Exceptions
{
    internal class StateException : Exception
    {
        internal StateException(string message)
            : base(message)
        {
        }
    }
}
