/*
 * One of the errors that CheckState rethrows at once instead of logging it and polling again.
 */
namespace ObriRel.NewPaySBP.Exceptions
{
    using System;

    internal class TokenException : Exception
    {
        public TokenException()
        {
        }

        public TokenException(string message)
            : base(message)
        {
        }
    }
}
