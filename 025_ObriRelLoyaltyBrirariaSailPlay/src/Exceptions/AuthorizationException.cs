/*
 * Exception type visible only inside the assembly, carrying an optional message.
 */
using System;

namespace ObriRel.Loyalty.Briraria.SailPlay.Exceptions
{
    internal class AuthorizationException : Exception
    {
        internal AuthorizationException() { }
        internal AuthorizationException(string message) : base(message) { }
    }
}
