/*
 * Exception type carrying just an optional message, marked serializable like IntegrationException.
 */
using System;

namespace ObriRel.MindBox.Exceptions
{
    [Serializable]
    class ValidationException : Exception
    {
        public ValidationException() { }
        public ValidationException(string message) : base(message) { }
    }
}
