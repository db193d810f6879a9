/*
 * An exception type that only passes its message to Exception.
 */
using System;

namespace ObriRel.Front.IIkoCard5
{
    public class InvalidAddedProductPriceException : Exception
    {
        public InvalidAddedProductPriceException(string message) : base(message)
        {
        }
    }
}
