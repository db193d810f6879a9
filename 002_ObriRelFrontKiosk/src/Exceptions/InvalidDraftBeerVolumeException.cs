/*
 * Declares a distinct exception type that carries only a caller-supplied message.
 */
using System;

namespace ObriRel.Front.Kiosk.Exceptions
{
    public class InvalidDraftBeerVolumeException : Exception
    {
        public InvalidDraftBeerVolumeException(string message) : base(message){}
    }
}
