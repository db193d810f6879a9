/*
 * Declares a serializable exception type whose only data is the caller-supplied message.
 */
using System;

namespace ObriRel.Front.Kiosk.Exceptions
{
    [Serializable]
    public class PluginRebootException : Exception
    {
        public PluginRebootException(string message) : base(message)
        {
        }
    }
}
