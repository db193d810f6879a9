/*
 * Also rethrown by CheckState; QrHelper's popup flow treats it as ending the payment.
 */
namespace ObriRel.NewPaySBP.Exceptions
{
    using System;

    internal class UrlException : Exception
    {
        public UrlException()
        {
        }

        public UrlException(string message)
            : base(message)
        {
        }
    }
}
