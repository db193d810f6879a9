/*
 * Wraps another ILog and prefixes every message with the class and method that called the wrapper,
 * as "[Class.Method]". Each overload first finds that context from the stack, then forwards the
 * prefixed text and its arguments unchanged to the inner log at the same level. In the Format
 * overloads the prefix is joined in front of the format string itself, so the placeholder
 * numbering in the caller's format still lines up with its arguments.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api;

namespace ObriRel.WebArrivals.Core;

public class LoggerWrapper : ILog
{
    /// <summary>
    /// Every call is forwarded to this log; the constructor stores it without any check.
    /// </summary>
    private readonly ILog _innerLog;

    public LoggerWrapper(ILog innerLog)
    {
        _innerLog = innerLog;
    }

    public void Info(string message)
    {
        var callerContext = GetCallerContext();
        _innerLog.Info($"{callerContext} {message}");
    }

    public void InfoFormat(string format, object arg)
    {
        var callerContext = GetCallerContext();
        _innerLog.InfoFormat($"{callerContext} {format}", arg);
    }

    public void InfoFormat(string format, object arg0, object arg1)
    {
        var callerContext = GetCallerContext();
        _innerLog.InfoFormat($"{callerContext} {format}", arg0, arg1);
    }

    public void InfoFormat(string format, object arg0, object arg1, object arg2)
    {
        var callerContext = GetCallerContext();
        _innerLog.InfoFormat($"{callerContext} {format}", arg0, arg1, arg2);
    }

    public void InfoFormat(string format, params object[] args)
    {
        var callerContext = GetCallerContext();
        _innerLog.InfoFormat($"{callerContext} {format}", args);
    }

    public void Warn(string message)
    {
        var callerContext = GetCallerContext();
        _innerLog.Warn($"{callerContext} {message}");
    }

    public void WarnFormat(string format, object arg)
    {
        var callerContext = GetCallerContext();
        _innerLog.WarnFormat($"{callerContext} {format}", arg);
    }

    public void WarnFormat(string format, object arg0, object arg1)
    {
        var callerContext = GetCallerContext();
        _innerLog.WarnFormat($"{callerContext} {format}", arg0, arg1);
    }

    public void WarnFormat(string format, object arg0, object arg1, object arg2)
    {
        var callerContext = GetCallerContext();
        _innerLog.WarnFormat($"{callerContext} {format}", arg0, arg1, arg2);
    }

    public void WarnFormat(string format, params object[] args)
    {
        var callerContext = GetCallerContext();
        _innerLog.WarnFormat($"{callerContext} {format}", args);
    }

    public void Error(string message)
    {
        var callerContext = GetCallerContext();
        _innerLog.Error($"{callerContext} {message}");
    }

    public void ErrorFormat(string format, object arg)
    {
        var callerContext = GetCallerContext();
        _innerLog.ErrorFormat($"{callerContext} {format}", arg);
    }

    public void ErrorFormat(string format, object arg0, object arg1)
    {
        var callerContext = GetCallerContext();
        _innerLog.ErrorFormat($"{callerContext} {format}", arg0, arg1);
    }

    public void ErrorFormat(string format, object arg0, object arg1, object arg2)
    {
        var callerContext = GetCallerContext();
        _innerLog.ErrorFormat($"{callerContext} {format}", arg0, arg1, arg2);
    }

    public void ErrorFormat(string format, params object[] args)
    {
        var callerContext = GetCallerContext();
        _innerLog.ErrorFormat($"{callerContext} {format}", args);
    }

    public void Error(string message, Exception exception)
    {
        var callerContext = GetCallerContext();
        _innerLog.Error($"{callerContext} {message}", exception);
    }

    /// <summary>
    /// Skips two frames, this method and the public logging method that called it, so frame 0 is
    /// the code that called the wrapper. Example: SomeService.Run calls Info, which calls this
    /// method, and the result is "[SomeService.Run]". The skip count of 2 holds only while each
    /// public method calls this one directly; an extra layer in between would shift the reported
    /// caller. Returns "[Unknown]" when no frame or method is available.
    /// </summary>
    private string GetCallerContext()
    {
        // Passing false skips gathering file and line information, which this method does not use.
        var frame = new StackTrace(2, false).GetFrame(0);
        if (frame?.GetMethod() != null)
        {
            var method = frame.GetMethod();
            var className = method.DeclaringType.Name;
            var methodName = method.Name;
            return $"[{className}.{methodName}]";
        }

        return "[Unknown]";
    }
}
