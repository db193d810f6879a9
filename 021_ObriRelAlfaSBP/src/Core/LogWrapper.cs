/*
 * Decorates the plugin's ILog so that each message is prefixed with the namespace-qualified class
 * and method that called the logger, and otherwise passes calls to the wrapped log unchanged.
 * Every public method computes that prefix itself and forwards to the matching inner method.
 * GetCallerContext assumes exactly one wrapper frame sits between it and the real caller, so
 * routing one wrapper method through another would name the wrapper instead.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Resto.Front.Api;

namespace ObriRel.AlfaSBP.Core
{
    public class LogWrapper : ILog
    {
        /// <summary>
        /// In this plugin the DI container supplies PluginContext.Log here.
        /// </summary>
        private readonly ILog _innerLog;

        public LogWrapper(ILog innerLog)
        {
            _innerLog = innerLog;
        }

        public void Info(string message)
        {
            var context = GetCallerContext();
            _innerLog.Info($"{context} {message}");
        }

        public void InfoFormat(string format, object arg)
        {
            var context = GetCallerContext();
            // The prefix is joined to the format string rather than to the argument, so the
            // placeholder indexes still refer to the same arguments.
            _innerLog.InfoFormat($"{context} {format}", arg);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg0, arg1, arg2);
        }

        public void InfoFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", args);
        }

        public void Warn(string message)
        {
            var context = GetCallerContext();
            _innerLog.Warn($"{context} {message}");
        }

        public void WarnFormat(string format, object arg)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg0, arg1, arg2);
        }

        public void WarnFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", args);
        }

        public void Error(string message)
        {
            var context = GetCallerContext();
            _innerLog.Error($"{context} {message}");
        }

        public void ErrorFormat(string format, object arg)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg0, arg1, arg2);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", args);
        }
        /// <summary>
        /// The exception is handed to the inner log separately, so its details are formatted by
        /// that log, not merged into the prefixed text.
        /// </summary>
        public void Error(string message, Exception exception)
        {
            var context = GetCallerContext();
            _innerLog.Error($"{context} {message}", exception);
        }

        /// <summary>
        /// Getting the caller information: Namespace, Class and Method
        /// </summary>
        /// <returns>Formatted string: [Namespace.Class.Method]</returns>
        private string GetCallerContext()
        {
            // Skipping two frames drops GetCallerContext and the wrapper method, so frame 0 is the
            // real caller. For example, ValidatePrivateKey logging a failure produces
            // "[ObriRel.AlfaSBP.ApiClient.Signing.CertificateRequestSigner.ValidatePrivateKey]
            // Private key validation failed.".
            var stackTrace = new StackTrace(skipFrames: 2, fNeedFileInfo: false);
            var stackFrame = stackTrace.GetFrame(0);

            // GetFrame returns null when the stack is shallower than the skipped frames, which
            // falls through to the fixed placeholder.
            if (stackFrame?.GetMethod() != null)
            {
                var method = (MethodBase)stackFrame.GetMethod();
                // FullName includes the namespace. A method with no declaring type is reported
                // under "Unknown".
                var className = method.DeclaringType?.FullName ?? "Unknown";
                var methodName = method.Name;
                return $"[{className}.{methodName}]";
            }

            return "[Unknown.Unknown.Unknown]";
        }
    }
}
