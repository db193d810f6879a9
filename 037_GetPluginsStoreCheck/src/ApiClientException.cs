/*
 * Exception type for API client failures, built empty, from a message, from a message and cause,
 * or by wrapping another exception.
 */
#pragma warning disable

using System;

namespace Get.Plugins.StoreCheck
{
    public class ApiClientException : Exception
    {
        public ApiClientException() 
        {            
        }

        public ApiClientException(string message) 
            : base(message)
        {            
        }

        public ApiClientException(string message, Exception innerException)
            : base(message, innerException)
        {            
        }

        /// <summary>
        /// Reuses the wrapped exception's message and keeps it as the inner exception.
        /// </summary>
        public ApiClientException(Exception ex)
            : base(ex.Message, ex)
        {            
        }
    }
}
