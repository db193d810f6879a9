/*
 * Carries a transport error to event handlers. It holds a code and optional arguments that are set
 * once in the constructor.
 */
using System;
using Get.IikoTransportApiClient.Enums;

namespace Get.IikoTransportApiClient.Handlers
{
    public sealed class TransportErrorEventArgs : EventArgs
    {
        public TransportErrorCode Code { get; }
        public object[] Args { get; }
        
        /// <summary>
        /// Calling with no extra arguments gives Args an empty array, while passing a single
        /// literal null makes Args itself null.
        /// </summary>
        public TransportErrorEventArgs(TransportErrorCode code, params object[] args)
        {
            Code = code;
            Args = args;
        }
    }
}
