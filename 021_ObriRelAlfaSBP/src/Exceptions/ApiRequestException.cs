/*
 * Exception type carrying a message and the exception that caused it.
 */
using System;

namespace ObriRel.AlfaSBP.Exceptions
{
    public class ApiRequestException : Exception
    {
        public ApiRequestException(string message, Exception innerException) : base(message, innerException) { }
    }
}
