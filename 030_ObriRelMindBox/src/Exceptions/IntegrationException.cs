/*
 * Exception type with only an empty and a message constructor, marked serializable.
 */
using System;

namespace ObriRel.MindBox.Exceptions
{
    [Serializable]
    class IntegrationException : Exception
    {
        public IntegrationException() { }
        public IntegrationException(string message) : base(message) { }
    }
}
