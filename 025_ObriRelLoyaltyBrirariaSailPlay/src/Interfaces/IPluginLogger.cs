/*
 * Declares the logging calls the plugin's code makes: a plain message and composite-format
 * variants at info, warning and error level, plus one extra error overload that carries an
 * exception.
 */
using System;

namespace ObriRel.Loyalty.Briraria.SailPlay.Interfaces
{
    /// <summary>
    /// The plugin's logger (Services/LogService passes each call to the front's log); the same
    /// interface as the Brilenor plugin's Core.IPluginLogger.
    /// </summary>
    public interface IPluginLogger
    {
        void Info(string message);
        /// <summary>
        /// Each level has one-, two- and three-argument overloads beside the params form, so an
        /// implementation has to provide all of them, even if it only forwards.
        /// </summary>
        void InfoFormat(string format, object arg);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(string format, params object[] args);

        void Warn(string message);
        void WarnFormat(string format, object arg);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(string format, params object[] args);

        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, object arg);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(string format, params object[] args);
    }
}
