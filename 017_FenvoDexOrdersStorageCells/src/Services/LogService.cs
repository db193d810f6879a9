/*
 * Wraps another ILog and prefixes every message or format string with "[Type.Method]" for the code
 * that called the logger. Each public method builds that prefix and forwards to the wrapped log's
 * method of the same name and arguments. The prefix is found by walking the stack from inside
 * GetCallerContext. This works because every public method calls GetCallerContext directly, so the
 * caller sits at a fixed depth.
 */
using Resto.Front.Api;
using System;
using System.Diagnostics;
using System.Reflection;

namespace FenvoDex.OrdersStorageCells.Services;

internal class LogService : ILog
{
    /// <summary>
    /// The logger that actually writes; this class only rewrites the text.
    /// </summary>
    private readonly ILog _log;

    public LogService(ILog log)
    {
        _log = log;
    }

    public void Info(string message)
    {
        // The prefix must be computed here in the public method itself; an extra helper layer
        // would shift the stack depth and name the wrong frame.
        var callerContext = GetCallerContext();
        _log.Info(callerContext + " " + message);
    }

    public void InfoFormat(string format, object arg)
    {
        var callerContext = GetCallerContext();
        // The prefix is joined to the format string, not to the arguments, so the placeholders in
        // format still line up with arg.
        _log.InfoFormat(callerContext + " " + format, arg);
    }

    public void InfoFormat(string format, object arg0, object arg1)
    {
        var callerContext = GetCallerContext();
        _log.InfoFormat(callerContext + " " + format, arg0, arg1);
    }

    public void InfoFormat(string format, object arg0, object arg1, object arg2)
    {
        var callerContext = GetCallerContext();
        _log.InfoFormat(callerContext + " " + format, arg0, arg1, arg2);
    }

    public void InfoFormat(string format, params object[] args)
    {
        var callerContext = GetCallerContext();
        _log.InfoFormat(callerContext + " " + format, args);
    }

    public void Warn(string message)
    {
        var callerContext = GetCallerContext();
        _log.Warn(callerContext + " " + message);
    }

    public void WarnFormat(string format, object arg)
    {
        var callerContext = GetCallerContext();
        _log.WarnFormat(callerContext + " " + format, arg);
    }

    public void WarnFormat(string format, object arg0, object arg1)
    {
        var callerContext = GetCallerContext();
        _log.WarnFormat(callerContext + " " + format, arg0, arg1);
    }

    public void WarnFormat(string format, object arg0, object arg1, object arg2)
    {
        var callerContext = GetCallerContext();
        _log.WarnFormat(callerContext + " " + format, arg0, arg1, arg2);
    }

    public void WarnFormat(string format, params object[] args)
    {
        var callerContext = GetCallerContext();
        _log.WarnFormat(callerContext + " " + format, args);
    }

    public void Error(string message)
    {
        var callerContext = GetCallerContext();
        _log.Error(callerContext + " " + message);
    }

    public void ErrorFormat(string format, object arg)
    {
        var callerContext = GetCallerContext();
        _log.ErrorFormat(callerContext + " " + format, arg);
    }

    public void ErrorFormat(string format, object arg0, object arg1)
    {
        var callerContext = GetCallerContext();
        _log.ErrorFormat(callerContext + " " + format, arg0, arg1);
    }

    public void ErrorFormat(string format, object arg0, object arg1, object arg2)
    {
        var callerContext = GetCallerContext();
        _log.ErrorFormat(callerContext + " " + format, arg0, arg1, arg2);
    }

    public void ErrorFormat(string format, params object[] args)
    {
        var callerContext = GetCallerContext();
        _log.ErrorFormat(callerContext + " " + format, args);
    }

    public void Error(string message, Exception exception)
    {
        var callerContext = GetCallerContext();
        _log.Error(callerContext + " " + message, exception);
    }

    private string GetCallerContext()
    {
        // Skipping 2 frames drops GetCallerContext and the LogService method, so frame 0 is the
        // caller. For example, Info called from ExternalDataService.AddOrUpdate yields
        // "[ExternalDataService.AddOrUpdate]". false skips file and line capture.
        var stackTrace = new StackTrace(2, false);
        var callingMethod = stackTrace.GetFrame(0)?.GetMethod();

        if (callingMethod != null)
        {
            var callerType = callingMethod.DeclaringType;
            var callerMethod = callingMethod.Name;

            // Only the short type name is used, without its namespace.
            return $"[{callerType.Name}.{callerMethod}]";
        }

        // Used when the stack has no frame at that depth.
        return "[Unknown]";
    }
}
