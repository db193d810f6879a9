/*
 * Plain exception type built from a message string, adding no extra data.
 */
using System;

namespace Get.Plugins.BravaTec.Helpers
{
    public class ApiClientException : Exception
    {
        public ApiClientException(string message)
            : base(message)
        {
        }
    }
}
