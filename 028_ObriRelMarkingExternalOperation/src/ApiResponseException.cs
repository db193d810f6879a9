/*
 * Exception type that ApiClient raises for every request failure.
 */
using System;

namespace ObriRel.MarkingExternalOperation
{
    internal class ApiResponseException : Exception
    {
        public ApiResponseException(string message) : base(message)
        {
        }
    }
}
