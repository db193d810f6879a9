/*
 * Follows the InnerException chain recursively and returns the message of the deepest exception;
 * an exception with no inner one returns its own Message.
 */
using System;

namespace Get.Component.ExternalOperations.Extentions
{
    public static class ExceptionExtensions
    {
        public static string GetExceptionString(this Exception exception)
        {
            if (exception.InnerException != null)
                return GetExceptionString(exception.InnerException);
            else
                return exception.Message;
        }
    }
}
