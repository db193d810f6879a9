/*
 * Plain exception type; its constructor only passes the message to Exception.
 */
using Resto.Front.Api;
using System;

namespace ObriRel.Front.IIkoCard5.Exceptions
{
    public class NegativeSmsBalanceException : Exception
    {
        public NegativeSmsBalanceException(string message) : base(message)
        {
        }
    }
}
