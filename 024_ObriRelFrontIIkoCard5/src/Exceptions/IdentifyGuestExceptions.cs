/*
 * An Exception subclass that adds no state of its own and offers just two constructors: one taking
 * a message and one taking no arguments.
 */
using System;

namespace ObriRel.Front.IIkoCard5.Exceptions
{
    public class IdentifyGuestExceptions : Exception
    {
        public IdentifyGuestExceptions(string message) : base(message)
        {
        }

        public IdentifyGuestExceptions()
        {
        }
    }
}
