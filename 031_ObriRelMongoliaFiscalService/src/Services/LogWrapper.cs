/*
 * Wraps another ILog and prefixes each message or format string with the type and method name of
 * whoever called the wrapper, then forwards the call to the inner log. Every public method calls
 * GetCallerContext directly, which keeps the stack depth it relies on the same for all of them.
 * For instance, the tax type error logged by ChequeTaskProcessor.BeforeDoCheckAction comes out as
 * "[ObriRel.MongoliaFiscalService.Services.ChequeTaskProcessor.BeforeDoCheckAction] Order ...
 * contains products ...".
 */
using Resto.Front.Api;
using System.Diagnostics;
using System.Reflection;

namespace ObriRel.MongoliaFiscalService.Services
{
    public class LogWrapper : ILog
    {
        private readonly ILog _innerLog;

        public LogWrapper(ILog innerLog)
        {
            _innerLog = innerLog;
        }

        public void Info(string message)
        {
            var context = GetCallerContext();
            _innerLog.Info(context + " " + message);
        }

        /// <summary>
        /// In the Format overloads the prefix becomes part of the format string, and the arguments
        /// are passed through as given.
        /// </summary>
        public void InfoFormat(string format, object arg)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat(context + " " + format, arg);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat(context + " " + format, arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat(context + " " + format, arg0, arg1, arg2);
        }

        public void InfoFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.InfoFormat(context + " " + format, args);
        }

        public void Warn(string message)
        {
            var context = GetCallerContext();
            _innerLog.Warn(context + " " + message);
        }

        public void WarnFormat(string format, object arg)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat(context + " " + format, arg);
        }


        public void WarnFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat(context + " " + format, arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat(context + " " + format, arg0, arg1, arg2);
        }

        public void WarnFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.WarnFormat(context + " " + format, args);
        }

        public void Error(string message)
        {
            var context = GetCallerContext();
            _innerLog.Error(context + " " + message);
        }

        public void ErrorFormat(string format, object arg)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat(context + " " + format, arg);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat(context + " " + format, arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat(context + " " + format, arg0, arg1, arg2);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            var context = GetCallerContext();
            _innerLog.ErrorFormat(context + " " + format, args);
        }

        /// <summary>
        /// The exception is passed on as its own argument, not folded into the text.
        /// </summary>
        public void Error(string message, System.Exception exception)
        {
            var context = GetCallerContext();
            _innerLog.Error(context + " " + message, exception);
        }

        /// <summary>
        /// Skipping two frames drops this method and the public wrapper method, so frame 0 is the
        /// wrapper's caller. Calling this through any extra helper would shift the result by one
        /// frame. Passing false skips file and line details, which the prefix does not use.
        /// </summary>
        private string GetCallerContext()
        {
            // Get the calling method and class info
            var stackTrace = new StackTrace(2, false);
            var frame = stackTrace.GetFrame(0);
            // With no frame or method, the fixed unknown text is returned instead of throwing.
            if (frame?.GetMethod() != null)
            {
                MethodBase method = frame.GetMethod();
                // A method without a declaring type is shown as "Unknown".
                string type = method.DeclaringType?.FullName ?? "Unknown";
                string name = method.Name;
                return $"[{type}.{name}]";
            }
            return $"[Unknown.Unknown.Unknown]";
        }
    }
}
