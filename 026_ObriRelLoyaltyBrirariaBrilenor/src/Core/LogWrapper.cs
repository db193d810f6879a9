/*
 * Forwards each IPluginLogger call to the front API log given at construction, overload for
 * overload and with the same arguments. Code that knows only IPluginLogger therefore ends up
 * writing to the front's log. The log reference is set once and never replaced.
 */
using System;

namespace ObriRel.Loyalty.Briraria.Brilenor.Core
{
    /// <summary>
    /// Adapts the front API log to the plugin's IPluginLogger interface (as the SailPlay plugin's
    /// LogService does); every call passes straight through with the same arguments.
    /// </summary>
    public class LogWrapper : IPluginLogger
    {
        /// <summary>
        /// Assigned only in the constructor, so every method can call it without a null check.
        /// </summary>
        private readonly Resto.Front.Api.ILog log;

        public LogWrapper(Resto.Front.Api.ILog log)
        {
            // Throwing on a null log makes the mistake show at construction rather than as a
            // NullReferenceException on the first logging call.
            this.log = log ?? throw new ArgumentNullException(nameof(log));
        }

        public void Info(string message)
        {
            log.Info(message);
        }

        public void InfoFormat(string format, object arg)
        {
            log.InfoFormat(format, arg);
        }

        public void InfoFormat(string format, object arg0, object arg1)
        {
            log.InfoFormat(format, arg0, arg1);
        }

        public void InfoFormat(string format, object arg0, object arg1, object arg2)
        {
            log.InfoFormat(format, arg0, arg1, arg2);
        }

        public void InfoFormat(string format, params object[] args)
        {
            // The args array is passed on unchanged, so the front log gets the same argument list
            // the caller built.
            log.InfoFormat(format, args);
        }

        public void Warn(string message)
        {
            log.Warn(message);
        }

        public void WarnFormat(string format, object arg)
        {
            log.WarnFormat(format, arg);
        }

        public void WarnFormat(string format, object arg0, object arg1)
        {
            log.WarnFormat(format, arg0, arg1);
        }

        public void WarnFormat(string format, object arg0, object arg1, object arg2)
        {
            log.WarnFormat(format, arg0, arg1, arg2);
        }

        public void WarnFormat(string format, params object[] args)
        {
            log.WarnFormat(format, args);
        }

        public void Error(string message)
        {
            log.Error(message);
        }

        public void Error(string message, Exception exception)
        {
            // The exception object itself is passed on, not its text, so the front log does the
            // formatting.
            log.Error(message, exception);
        }

        public void ErrorFormat(string format, object arg)
        {
            log.ErrorFormat(format, arg);
        }

        public void ErrorFormat(string format, object arg0, object arg1)
        {
            log.ErrorFormat(format, arg0, arg1);
        }

        public void ErrorFormat(string format, object arg0, object arg1, object arg2)
        {
            log.ErrorFormat(format, arg0, arg1, arg2);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            log.ErrorFormat(format, args);
        }
    }
}
