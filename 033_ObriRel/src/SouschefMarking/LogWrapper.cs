/*
 * Adapts the front's ILog to the plugin's own logging interface. Every method forwards its
 * arguments unchanged to the ILog method of the same name and shape, and the class keeps no state
 * besides the wrapped log. Code written against ILogSousChefMarkingPlugin, such as the scan view
 * model, thus writes into the front's log.
 */
using System;
using Resto.Front.Api;

namespace ObriRel.SouschefMarking
{
    /// <summary>
    /// The plugin's log: passes every call to the host's log.
    /// </summary>
    internal sealed class LogWrapper : ILogSousChefMarkingPlugin
    {
        private readonly ILog _log;

        public LogWrapper(ILog log)
        {
            // The log is stored as given; a null log fails only at the first logging call.
            _log = log;
        }

        public void Info(string message) => _log.Info(message);
        /// <summary>
        /// The one-, two- and three-argument overloads pass their arguments separately, as {0}, {1}
        /// and {2} of the format, with no array built here.
        /// </summary>
        public void InfoFormat(string format, object arg) => _log.InfoFormat(format, arg);
        public void InfoFormat(string format, object arg0, object arg1) => _log.InfoFormat(format, arg0, arg1);
        public void InfoFormat(string format, object arg0, object arg1, object arg2) => _log.InfoFormat(format, arg0, arg1, arg2);
        /// <summary>
        /// The params overload hands the array on as it is.
        /// </summary>
        public void InfoFormat(string format, params object[] args) => _log.InfoFormat(format, args);
        public void Warn(string message) => _log.Warn(message);
        public void WarnFormat(string format, object arg) => _log.WarnFormat(format, arg);
        public void WarnFormat(string format, object arg0, object arg1) => _log.WarnFormat(format, arg0, arg1);
        public void WarnFormat(string format, object arg0, object arg1, object arg2) => _log.WarnFormat(format, arg0, arg1, arg2);
        public void WarnFormat(string format, params object[] args) => _log.WarnFormat(format, args);
        public void Error(string message) => _log.Error(message);
        /// <summary>
        /// The exception object goes along with the message, not just its text.
        /// </summary>
        public void Error(string message, Exception exception) => _log.Error(message, exception);
        public void ErrorFormat(string format, object arg) => _log.ErrorFormat(format, arg);
        public void ErrorFormat(string format, object arg0, object arg1) => _log.ErrorFormat(format, arg0, arg1);
        public void ErrorFormat(string format, object arg0, object arg1, object arg2) => _log.ErrorFormat(format, arg0, arg1, arg2);
        public void ErrorFormat(string format, params object[] args) => _log.ErrorFormat(format, args);
    }
}
