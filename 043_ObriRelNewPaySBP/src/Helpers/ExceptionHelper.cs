/*
 * Returns the message of the deepest exception in an InnerException chain, recursing until none
 * remains.
 */
using System;

namespace ObriRel.NewPaySBP.Helpers
{
    class ExceptionHelper
    {
        internal static string GetInnerException(Exception ex)
        {
            if (ex.InnerException == null)
                return ex.Message;
            return GetInnerException(ex.InnerException);
        }
    }
}
