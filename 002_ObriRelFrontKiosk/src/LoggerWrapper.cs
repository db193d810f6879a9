/*
 * Wraps the host log so that every message carries the calling type and method as a
 * "[Type.Method]" prefix. Each logging method works out the caller's context, puts it in front of
 * the message or format string, and forwards the call unchanged to the inner log.
 */
using System;
using System.Diagnostics;

namespace ObriRel.Front.Kiosk
{
    public class LoggerWrapper : Resto.Front.Api.ILog
    {
        private readonly Resto.Front.Api.ILog _innerLog;

        public LoggerWrapper(Resto.Front.Api.ILog innerLog)
        {
            _innerLog = innerLog;
        }

        public void Info(string message)
        {
            string context = GetCallerContext();
            _innerLog.Info($"{context} {message}");
        }

        public void InfoFormat(string format, object arg)
        {
            string context = GetCallerContext();
            // The prefix goes into the format string itself. It contains no braces, so
            // placeholders such as {0} still refer to the same arguments.
            _innerLog.InfoFormat($"{context} {format}", arg);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            string context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            string context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", arg0, arg1, arg2);
        }

        public void InfoFormat(string format, params object[] args)
        {
            string context = GetCallerContext();
            _innerLog.InfoFormat($"{context} {format}", args);
        }

        public void Warn(string message)
        {
            string context = GetCallerContext();
            _innerLog.Warn($"{context} {message}");
        }

        public void WarnFormat(string format, object arg)
        {
            string context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            string context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            string context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", arg0, arg1, arg2);
        }

        public void WarnFormat(string format, params object[] args)
        {
            string context = GetCallerContext();
            _innerLog.WarnFormat($"{context} {format}", args);
        }

        public void Error(string message)
        {
            string context = GetCallerContext();
            _innerLog.Error($"{context} {message}");
        }

        public void ErrorFormat(string format, object arg)
        {
            string context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            string context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            string context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", arg0, arg1, arg2);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            string context = GetCallerContext();
            _innerLog.ErrorFormat($"{context} {format}", args);
        }

        public void Error(string message, Exception exception)
        {
            string context = GetCallerContext();
            _innerLog.Error($"{context} {message}", exception);
        }

        /// <summary>
        /// StackTrace(2) skips this method and the wrapper method that called it, so frame 0 is the
        /// code that called Info, Warn or Error. For example, a call to Info("done") from
        /// MenuLoader.FillMenu logs "[MenuLoader.FillMenu] done". If no frame is available, the
        /// prefix is "[Unknown]".
        /// </summary>
        private string GetCallerContext()
        {
            var stackTrace = new StackTrace(2, false);
            var frame = stackTrace.GetFrame(0);
            if (frame?.GetMethod() != null)
            {
                var method = frame.GetMethod();
                string typeName = method.DeclaringType.Name;
                string methodName = method.Name;
                return $"[{typeName}.{methodName}]";
            }

            return "[Unknown]";
        }
    }
}
