/*
 * Passes per-call connection data to RPC methods through static AsyncLocal slots, which the
 * handler fills before dispatch.
 */
using System;
using System.Threading;

namespace Get.Component.JsonRpc.Handler
{
    public class RpcContext
    {
        private static readonly AsyncLocal<Guid> _currentConnectionId = new AsyncLocal<Guid>();
        private static readonly AsyncLocal<object> _currentConnectionData = new AsyncLocal<object>();

        public static Guid CurrentConnectionId
        {
            get => _currentConnectionId.Value;
            internal set=>_currentConnectionId.Value = value;
        }

        internal static object CurrentConnectionObject { private get => _currentConnectionData.Value; set => _currentConnectionData.Value = value; }

        /// <summary>
        /// Unset data is null, so the cast gives null for reference types and throws
        /// NullReferenceException for value types. A mismatched type throws InvalidCastException.
        /// </summary>
        public static T GetCurrentConnectionData<T>()
        {
            return (T)_currentConnectionData.Value;
        }
    }
}
